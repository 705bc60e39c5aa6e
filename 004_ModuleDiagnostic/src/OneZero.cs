/*
 * Runs one write-and-verify RAM test using the oneZeroData pattern from PatternData. Run turns a
 * share of available physical memory into a count of fixed-size chunks and allocates them through
 * MemoryHandler. It converts the uint pattern to bytes and asks SweepPattern to verify the chunks
 * while honouring the cancellation token. On each failing step it logs an onezero-keyed message
 * and a Portuguese fail log, finishes with DIAG_ERROR and frees any chunk array already held. A
 * match finishes with DIAG_OK, and a cancel after allocation frees memory without a final code.
 */
using System;

namespace ModuleDiagnostic
{
    public class OneZero : MemoryDiagnostic
    {
        public OneZero(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic) 
            : base(info, "OneZero", "Teste padrão 4",
                   "Write/Verify Memory Test - Pattern: OneZero (0x00000000->0xffffffff...)", 
                   "onezero_test_init", parentDiagnostic)
        {
        }

        public override void Run()
        {
            // The base run precedes the cancellation check, so a cancel raised meanwhile ends the
            // test before anything is allocated.
            base.Run();

            if (IsCancelationRequested())
                return;

            // Percentage is applied before the divisions, and integer division floors: 4 GiB
            // available, 75 percent and 1 MiB chunks give 4294967296*75/(100*1048576) = 3072
            // chunks.
            uint chunk_amount = (uint)((memoryInfo.AvailablePhysical * (ulong)MemoryHandler.TESTED_MEMORY_PERCENTAGE) / 
                                       ((ulong)(100L * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES)));

            IntPtr[] alloc_addr;

            try
            {
                //allocate memory
                alloc_addr = MemoryHandler.AllocMemoryMarshal(chunk_amount);
            }
            catch (Exception e)
            {
                // Allocation threw before returning an array, so there is nothing to free here.
                Result.AddMessage("onezero_mem_alloc", "Memory allocation error. Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            for (uint i = 0; i < chunk_amount; i++)
            {
                // One zero pointer aborts the test; the whole array is released through
                // FreeMemoryMarshal first.
                if (alloc_addr[i] == IntPtr.Zero)
                {
                    Result.AddMessage("onezero_mem_alloc", "Memory allocation failed! Chunk #: " + i);
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(alloc_addr);
                    return;
                }
            }

            // The product is formed in long and divided by 2^30 as a double, so 3072 chunks of 1
            // MiB report 3 GB.
            Result.AddMessage("onezero_mem_alloc", "Successfully allocated " +
                                                     (((long)chunk_amount * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES) /
                                                      1073741824.0) + " GB");

            byte[] pattern_byte;
            try
            {
                // Runs after a successful allocation, which is why its failure branch frees the
                // chunks.
                pattern_byte = MemoryHandler.UintArrToByteArr(PatternData.oneZeroData);
            }
            catch (Exception e)
            {
                Result.AddMessage("onezero_uint2byte", "Conversion of uint[] to byte[] error. " +
                                                        "Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            bool ret = false;
            // The pattern's word count, bytes divided by the 4-byte size of a uint, is passed
            // along with the token so the sweep can see cancellation.
            try
            {
                //memory verification
                ret = MemoryHandler.SweepPattern(alloc_addr, pattern_byte, pattern_byte.Length / 4, CancelationTokenSource.Token);
            }
            catch (Exception e)
            {
                Result.AddMessage("onezero_sweep_pat", "An exception occured while evaluating memory. Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            // A cancel during the sweep frees memory and leaves before ret is used, so an
            // interrupted run is reported as neither pass nor fail.
            if (IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            // Added whenever the sweep returned normally, before ret is checked, so it also
            // precedes a mismatch report.
            Result.AddMessage("onezero_sweep_pat", "Successfully verified memory");

            // false from SweepPattern means the data read back differs from the pattern written.
            if (!ret)
            {
                Result.AddMessage("onezero_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
            }
            else
            {
                Result.AddMessage("onezero_final_res", "Memory test success!");
                // On success the chunks are freed before FinishResults; the mismatch branch
                // finishes first and frees afterward.
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }
    }
}
