/*
 * Runs one write-and-verify RAM test using the walkingInvOnesData pattern from PatternData. Run
 * sizes the test from available physical memory, a tested percentage and a chunk size, then
 * allocates that many chunks via MemoryHandler. It converts the uint pattern into bytes, and
 * SweepPattern compares every chunk against it while watching the cancellation token. Each failing
 * step records a walking_inv_ones-keyed message and a Portuguese fail log, ends with DIAG_ERROR
 * and frees the chunk array whenever one exists. A full match ends with DIAG_OK, and a cancel
 * after allocation frees memory and returns without a final code.
 */
using System;

namespace ModuleDiagnostic
{
    public class WalkingInvOnes : MemoryDiagnostic
    {
        public WalkingInvOnes(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic)
            : base(info, "Walking Inverted Ones", "Teste padrão 2",
                   "Write/Verify Memory Test - Pattern: Walking Inverted Ones (0x00000001->0xfffffffe->0x00000002->0xfffffffd...)", 
                   "walking_inv_ones_test_init", parentDiagnostic)
        {
        }

        public override void Run()
        {
            // The base run precedes the cancellation check, so a cancel requested meanwhile stops
            // the test before memory is allocated.
            base.Run();

            if (IsCancelationRequested())
                return;

            // The percentage is applied before dividing and the integer division floors: 2 GiB
            // available, 50 percent and 1 MiB chunks give 2147483648*50/(100*1048576) = 1024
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
                // The exception left no array behind, so this branch returns without freeing.
                Result.AddMessage("walking_inv_ones_mem_alloc", "Memory allocation error. Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            for (uint i = 0; i < chunk_amount; i++)
            {
                // A zero pointer in any slot marks a failed chunk; the whole array is released
                // before the error return.
                if (alloc_addr[i] == IntPtr.Zero)
                {
                    Result.AddMessage("walking_inv_ones_mem_alloc", "Memory allocation failed! Chunk #: " + i);
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(alloc_addr);
                    return;
                }
            }

            // Multiplied in long and divided by 2^30 as a double, so 1024 chunks of 1 MiB report 1
            // GB.
            Result.AddMessage("walking_inv_ones_mem_alloc", "Successfully allocated " +
                                                     (((long)chunk_amount * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES) /
                                                      1073741824.0) + " GB");

            byte[] pattern_byte;
            try
            {
                // Because allocation already succeeded, the catch below must release the chunks.
                pattern_byte = MemoryHandler.UintArrToByteArr(PatternData.walkingInvOnesData);
            }
            catch (Exception e)
            {
                Result.AddMessage("walking_inv_ones_uint2byte", "Conversion of uint[] to byte[] error. " +
                                                        "Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            bool ret = false;
            // SweepPattern receives the pattern's word count, bytes divided by the 4-byte size of
            // a uint, and the token so it can notice cancellation.
            try
            {
                //memory verification
                ret = MemoryHandler.SweepPattern(alloc_addr, pattern_byte, pattern_byte.Length / 4, CancelationTokenSource.Token);
            }
            catch (Exception e)
            {
                Result.AddMessage("walking_inv_ones_sweep_pat", "An exception occured while evaluating memory. Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            // A cancel observed after the sweep frees memory and leaves, so an interrupted sweep
            // is never reported as pass or fail.
            if (IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            // Recorded whenever the sweep returned normally and before ret is checked, so it also
            // precedes a mismatch report.
            Result.AddMessage("walking_inv_ones_sweep_pat", "Successfully verified memory");

            // A false return from SweepPattern means some read-back word differs from the written
            // pattern.
            if (!ret)
            {
                Result.AddMessage("walking_inv_ones_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
            }
            else
            {
                Result.AddMessage("walking_inv_ones_final_res", "Memory test success!");
                // On success the chunks are released before FinishResults, whereas the mismatch
                // branch finishes first and releases after.
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }
    }
}
