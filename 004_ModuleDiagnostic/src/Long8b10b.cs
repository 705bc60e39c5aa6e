/*
 * Runs one write-and-verify RAM test using the long8b10bData pattern from PatternData. Run derives
 * a chunk count from available physical memory and a tested percentage. It allocates those chunks
 * through MemoryHandler, turns the uint pattern into bytes and lets SweepPattern compare every
 * chunk against it while watching the cancellation token. Any failing stage records a
 * long8b10b-prefixed message and a Portuguese fail log, finishes with DIAG_ERROR and releases the
 * chunk array when one exists. A full match finishes with DIAG_OK.
 */
using System;

namespace ModuleDiagnostic
{
    public class Long8b10b : MemoryDiagnostic
    {
        public Long8b10b(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic)
            : base(info, "Long8b10b", "Teste padrão 11", 
                  "Write/Verify Memory Test - Pattern: Long8b10b (0x16161616->0x16161616...)", 
                  "long8b10b_test_init", parentDiagnostic)
        {
        }

        public override void Run()
        {
            // The base run comes before the cancellation check, so a cancel requested meanwhile
            // ends the test before memory is allocated.
            base.Run();

            if (IsCancelationRequested())
                return;

            // The integer division floors the chunk count: with 16 GiB available, 25 percent and 1
            // MiB chunks, 17179869184*25/(100*1048576) = 4096 chunks, and any remainder smaller
            // than one chunk is left untested.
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
                // The exception means no array came back, so this branch returns without freeing.
                Result.AddMessage("long8b10b_mem_alloc", "Memory allocation error. Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            for (uint i = 0; i < chunk_amount; i++)
            {
                // Any zero entry marks a chunk that was not allocated; the full array is passed to
                // FreeMemoryMarshal and the test ends as an error.
                if (alloc_addr[i] == IntPtr.Zero)
                {
                    Result.AddMessage("long8b10b_mem_alloc", "Memory allocation failed! Chunk #: " + i);
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(alloc_addr);
                    return;
                }
            }

            // Uses long for the byte product and divides by 2^30 as a double, so 6144 chunks of 1
            // MiB report 6 GB.
            Result.AddMessage("long8b10b_mem_alloc", "Successfully allocated " +
                                                     (((long)chunk_amount * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES) /
                                                      1073741824.0) + " GB");

            byte[] pattern_byte;
            try
            {
                // Conversion comes after allocation, so its error path must also release the
                // chunks.
                pattern_byte = MemoryHandler.UintArrToByteArr(PatternData.long8b10bData);
            }
            catch (Exception e)
            {
                Result.AddMessage("long8b10b_uint2byte", "Conversion of uint[] to byte[] error. " +
                                                        "Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            bool ret = false;
            // The pattern length is given in 32-bit words, its byte count divided by 4. The token
            // lets the sweep observe a cancel request.
            try
            {
                //memory verification
                ret = MemoryHandler.SweepPattern(alloc_addr, pattern_byte, pattern_byte.Length / 4, CancelationTokenSource.Token);
            }
            catch (Exception e)
            {
                Result.AddMessage("long8b10b_sweep_pat", "An exception occured while evaluating memory. Exception: " + e.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            // A cancel seen after the sweep frees the chunks and returns, so neither a pass nor a
            // fail is recorded for an interrupted run.
            if (IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                return;
            }

            // Added after any sweep that did not throw, before ret is checked, so it precedes the
            // mismatch message too.
            Result.AddMessage("long8b10b_sweep_pat", "Successfully verified memory");

            // ret false means SweepPattern found data that differs from the written pattern.
            if (!ret)
            {
                Result.AddMessage("long8b10b_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
            }
            else
            {
                Result.AddMessage("long8b10b_final_res", "Memory test success!");
                // Chunks are freed before FinishResults on success, but after it in the mismatch
                // branch above.
                MemoryHandler.FreeMemoryMarshal(alloc_addr);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }
    }
}
