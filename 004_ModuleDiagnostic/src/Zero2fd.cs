/*
 * Runs a write-and-verify RAM test with the zero2fd pattern. After the shared MemoryDiagnostic
 * setup in base.Run, it divides a share of available physical memory into fixed chunks and
 * allocates them unmanaged through MemoryHandler. It then converts the pattern words to bytes,
 * sweeps the pattern over every chunk under the cancellation token, and finishes with DIAG_OK or
 * DIAG_ERROR. Every path that gets past allocation frees the chunks before returning.
 */
using System;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Memory diagnostic using the 0x00020002->0xfffdfffd (zero2fd) Testing Pattern.
    /// </summary>
    public class Zero2fd : MemoryDiagnostic
    {
        /// <summary>
        /// Passes the test's name, display name, description and identifiers to MemoryDiagnostic;
        /// all behaviour is in Run.
        /// </summary>
        public Zero2fd(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic)
            : base(info, nameof(Zero2fd), "Teste padrão 15", "Write/Verify Memory Test - Pattern: Zero2fd (0x00020002->0xfffdfffd...)",
                  "zero2fd_test_init", parentDiagnostic)
        {
        }

        public override void Run()
        {
            base.Run();

            // The shared setup in base.Run comes first, and a cancellation requested by then ends
            // the test with nothing allocated.
            if (IsCancelationRequested()) return;

            // number of memory chunks to test, based on the tested percentage of available memory
            uint chunkAmount = (uint)((ulong)((long)memoryInfo.AvailablePhysical * MemoryHandler.TESTED_MEMORY_PERCENTAGE) / (ulong)(100L * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES));

            // alocate unmanaged memory using a pointer
            IntPtr[] allocatedPointers;
            // Integer division drops any partial
            // chunk: with a 50 percent share and 1,048,576-byte chunks, 8,590,000,000 available
            // bytes give 4096 chunks.
            try
            {
                allocatedPointers = MemoryHandler.AllocMemoryMarshal(chunkAmount);
            }
            catch (Exception e)
            {
                // An exception here leaves nothing to free, so this is the one failure path that
                // returns without FreeMemoryMarshal.
                Result.AddMessage("zero2fd_mem_alloc", "Memory allocation error. Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            // check if there is any memory that could not be allocated
            for (uint i = 0; i < chunkAmount; i++)
            {
                // Expects one pointer per chunk. A single zero entry fails the whole test and
                // hands the entire array back to FreeMemoryMarshal.
                if (allocatedPointers[i] == IntPtr.Zero)
                {
                    Result.AddMessage("zero2fd_mem_alloc", $"Memory allocation failed! Chunk #: {i}");
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(allocatedPointers);
                    return;
                }
            }
            // Dividing by 1073741824.0, which is 2 to the 30th, reports binary gigabytes with a
            // fractional part.
            Result.AddMessage("zero2fd_mem_alloc", $"Successfully allocated {(long)chunkAmount * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES / 1073741824.0} GB");

            // convert uint[] to byte[]
            byte[] patternBytes;
            try
            {
                patternBytes = MemoryHandler.UintArrToByteArr(PatternData.zero2fdData);
            }
            catch (Exception e)
            {
                Result.AddMessage("zero2fd_uint2byte", "Conversion of uint[] to byte[] error. Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedPointers);
                return;
            }

            // sweep through the allocated memory with the defined pattern
            bool finalResult = false;
            try
            {
                // The third argument is the pattern length in 32-bit words, four bytes each,
                // matching the uint source.
                finalResult = MemoryHandler.SweepPattern(allocatedPointers, patternBytes, patternBytes.Length / 4, CancelationTokenSource.Token);
            }
            catch (Exception e)
            {
                Result.AddMessage("zero2fd_sweep_pat", "An exception occured while evaluating memory. Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedPointers);
                return;
            }

            // in case the test had been stopped
            if (IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(allocatedPointers);
                return;
            }

            // This only states that the sweep completed; whether the pattern matched is decided
            // just below.
            Result.AddMessage("zero2fd_sweep_pat", "Successfully verified memory");

            if (!finalResult)
            {
                Result.AddMessage("zero2fd_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedPointers);
                return;
            }
            else
            {
                Result.AddMessage("zero2fd_final_res", "Memory test success!");
                // On success the chunks are freed before the result is finished, while the failure
                // branches finish first.
                MemoryHandler.FreeMemoryMarshal(allocatedPointers);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
                return;
            }
        }
    }
}
