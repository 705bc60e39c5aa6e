/*
 * Runs one write-and-verify RAM test using the walkingOnesData pattern from PatternData. Run
 * derives a chunk count from available physical memory and a tested percentage, then allocates
 * that many chunks with MemoryHandler. It converts the uint pattern into bytes and lets
 * SweepPattern check every chunk against it under the cancellation token. Each failure stage adds
 * a walking_ones-keyed message and a Portuguese fail log, ends with DIAG_ERROR and frees the chunk
 * array if one was obtained. A match ends with DIAG_OK, and a cancel after allocation frees memory
 * without setting a code here.
 */
using System;

namespace ModuleDiagnostic
{
    public class WalkingOnes : MemoryDiagnostic
    {
        public WalkingOnes(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic) 
            : base(info, "Walking Ones", "Teste padrão 1",
                  "Write/Verify Memory Test - Pattern: Walking Ones (0x00000001->0x00000002->0x00000004->0x00000008...)", 
                  "walking_ones_test_init", parentDiagnostic)
        {
        }

        public override void Run()
        {
            // The base run happens before the cancellation check, so a cancel raised in the
            // meantime stops the test before allocation.
            base.Run();

            if (IsCancelationRequested())
                return;

            // Integer division floors the count after the percentage is applied: 32 GiB available,
            // 50 percent and 1 MiB chunks give 34359738368*50/(100*1048576) = 16384 chunks.
            uint chunk_amount = (uint) ((memoryInfo.AvailablePhysical * (ulong)MemoryHandler.TESTED_MEMORY_PERCENTAGE) /
                                        ((ulong)(100L * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES)));

            IntPtr[] alloc_addr;

            try
            {
                //allocate memory
                alloc_addr = MemoryHandler.AllocMemoryMarshal(chunk_amount);
            }
            catch (Exception e)
            {
                // Allocation threw before producing an array, so there is nothing to free.
                Result.AddMessage("walking_ones_mem_alloc", "Memory allocation error. Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            for (uint i = 0; i < chunk_amount; i++)
            {
                // Any zero pointer marks a chunk that was not allocated; the full array is handed
                // to FreeMemoryMarshal before the error return.
                if (alloc_addr[i] == IntPtr.Zero)
                {
                    Result.AddMessage("walking_ones_mem_alloc", "Memory allocation failed! Chunk #: " + i);
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(alloc_addr);
                    return;
                }
            }
            // The product is built in long and divided by 2^30 as a double, so 16384 chunks of 1
            // MiB report 16 GB.
            Result.AddMessage("walking_ones_mem_alloc", "Successfully allocated " +
                                                        (((long)
                                                             chunk_amount * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES) /
                                                         1073741824.0) + " GB");

            byte[] pattern_byte;
            try
            {
                // This step follows a successful allocation, so its failure branch must free the
                // chunks.
                pattern_byte = MemoryHandler.UintArrToByteArr(PatternData.walkingOnesData);
            }
            catch (Exception e)
            {
                Result.AddMessage("walking_ones_uint2byte", "Conversion of uint[] to byte[] error. " +
                                                       "Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            bool ret = false;
            // The length passed is in 32-bit words, the byte count divided by 4, and the token
            // lets the sweep see a cancel request.
            try
            {
                //memory verification
                ret = MemoryHandler.SweepPattern(alloc_addr, pattern_byte, pattern_byte.Length / 4, CancelationTokenSource.Token);
            }
            catch (Exception e)
            {
                Result.AddMessage("walking_ones_sweep_pat", "An exception occured while evaluating memory. Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            // A cancel during the sweep frees the chunks and returns before ret is read, so no
            // pass or fail is recorded.
            if (IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            // Added whenever the sweep returned without throwing and before ret is checked, so it
            // appears even ahead of a mismatch report.
            Result.AddMessage("walking_ones_sweep_pat", "Successfully verified memory");

            // ret false means SweepPattern found read-back data that differs from the written
            // pattern.
            if (!ret)
            {
                Result.AddMessage("walking_ones_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
            }
            else
            {
                Result.AddMessage("walking_ones_final_res", "Memory test success!");
                // On success memory is freed before FinishResults, the opposite order from the
                // mismatch branch.
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }
    }
}
