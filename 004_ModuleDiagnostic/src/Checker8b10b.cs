/*
 * Runs seven write-and-verify RAM tests that differ only in the pattern table taken from
 * PatternData and in the prefix of their message keys. Each Run calls MemoryDiagnostic.Run to
 * start the result and log a header, works out a chunk count from available physical memory, and
 * allocates the chunks through MemoryHandler. It then checks that each chunk pointer is non-zero,
 * converts the uint pattern to bytes, and passes the pointers, the pattern and the shared
 * cancellation token to SweepPattern. On every path after a successful allocation, the pointer
 * array goes back to FreeMemoryMarshal. Each error adds a keyed message, a Portuguese fail log and
 * DIAG_ERROR through FinishResults.
 */
using System;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Pattern test fed by PatternData.checker8b10bData; all of its message keys begin with
    /// checker8b10b_.
    /// </summary>
    public class Checker8b10b : MemoryDiagnostic
    {
        /// <summary>
        /// Hands the internal name, the display label, the description and the key used for header
        /// messages to MemoryDiagnostic, which fixes progress at two steps.
        /// </summary>
        public Checker8b10b(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(info, "Checker8b10b", 
            "Teste padrão 13", "Write/Verify Memory Test - Pattern: Checker8b10b (0xb5b5b5b5->0x4a4a4a4a...)", "checker8b10b_test_init", parentDiagnostic) { }

        public override void Run()
        {
            // Starts the result and writes the header, moving progress to step 1 of 2; every
            // message below is added after this start.
            base.Run();
            // Nothing has been allocated yet, so a cancelled run can return with no cleanup; no
            // result code is set on this path.
            if(IsCancelationRequested())
                return;
            // Multiplies before dividing so the percentage keeps its precision, then integer
            // division floors to whole chunks. For example, 8 GiB available, 50 percent and 64 MiB
            // chunks give 8589934592 × 50 / (100 × 67108864) = 64. Less memory than one chunk's
            // share gives 0 chunks, which skips the pointer check loop.
            uint chunks = (uint)(memoryInfo.AvailablePhysical * (ulong)MemoryHandler.TESTED_MEMORY_PERCENTAGE / ((ulong)(100L * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES)));

            nint[] allocatedMemoryPtr;
            try
            {
                // Returns one pointer per chunk; when it throws, no array exists yet, so the catch
                // returns without freeing.
                allocatedMemoryPtr = MemoryHandler.AllocMemoryMarshal(chunks);
            }
            catch (Exception e1)
            {
                Result.AddMessage("checker8b10b_mem_alloc", "Memory allocation error. Exception: " + e1.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            // A zero entry marks a chunk that was not obtained; the run stops at the first such
            // index and passes the whole array to FreeMemoryMarshal.
            for(uint i = 0; i < chunks; i++)
            {
                if(allocatedMemoryPtr[i] == 0)
                {
                    Result.AddMessage("checker8b10b_mem_alloc", "Memory allocation failed! Chunk #: " + i);
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                    return;
                }
            }

            // Converts total bytes to GiB by dividing by 2^30; 64 chunks of 64 MiB are 4294967296
            // bytes, which prints as 4.
            Result.AddMessage("checker8b10b_mem_alloc", "Successfully allocated " + (chunks * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES / 1.073741824e+9) + " GB");


            byte[] patternBytes;

            try
            {
                // The pattern table is stored as uint values and SweepPattern takes bytes; every
                // exit from this point on frees allocatedMemoryPtr.
                patternBytes = MemoryHandler.UintArrToByteArr(PatternData.checker8b10bData);
            }
            catch (Exception e2)
            {
                Result.AddMessage("checker8b10b_uint2byte", "Conversion of uint[] to byte[] error. Exception: " + e2.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }

            // Only read after SweepPattern returns normally, because its catch block always
            // returns.
            bool successState = false;

            try
            {
                // Length / 4 turns the byte count back into the number of uint entries: an 8-entry
                // table becomes 32 bytes, which gives 8. The shared token lets a cancellation
                // reach the sweep while it runs.
                successState = MemoryHandler.SweepPattern(allocatedMemoryPtr, patternBytes, patternBytes.Length / 4, GenericDiagnostic.CancelationTokenSource.Token);
            }
            catch (Exception e3)
            {
                Result.AddMessage("checker8b10b_sweep_pat", "An exception occured while evaluating memory. Exception: " + e3.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            // A cancelled run frees memory and leaves without a pass or fail code, whatever
            // SweepPattern returned; progress stays at step 1.
            if(IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            // This message is added whenever the sweep returned without an exception or
            // cancellation, before successState is looked at.
            Result.AddMessage("checker8b10b_sweep_pat", "Successfully verified memory");

            // A false return is reported as a mismatch between written and read-back data, and
            // FinishResults moves progress to step 2.
            if(!successState)
            {
                Result.AddMessage("checker8b10b_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            else
            {
                Result.AddMessage("checker8b10b_final_res", "Memory test success!");
                // On this success path, memory is freed before the result is finished; on the
                // error paths, it is freed after.
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }
    }

    /// <summary>
    /// Same flow as Checker8b10b, using PatternData.five7Data and message keys prefixed five7_.
    /// </summary>
    public class Five7 : MemoryDiagnostic
    {
        /// <summary>
        /// Display label "Teste padrão 14" and the step key five7_test_init go to MemoryDiagnostic,
        /// which uses that key for the header lines.
        /// </summary>
        public Five7(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(info, "Five7", 
            "Teste padrão 14", "Write/Verify Memory Test - Pattern: Five7 (0x55555557->0x55575555...)", "five7_test_init", parentDiagnostic)
        {
        }

        public override void Run()
        {
            base.Run();
            if(IsCancelationRequested())
                return;
            // Reads memoryInfo.AvailablePhysical when the test runs, not when it is built, so each
            // run sizes itself from the value at that moment.
            uint chunks = (uint)(memoryInfo.AvailablePhysical * (ulong)MemoryHandler.TESTED_MEMORY_PERCENTAGE / ((ulong)(100L * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES)));

            nint[] allocatedMemoryPtr;
            try
            {
                allocatedMemoryPtr = MemoryHandler.AllocMemoryMarshal(chunks);
            }
            catch (Exception e1)
            {
                Result.AddMessage("five7_mem_alloc", "Memory allocation error. Exception: " + e1.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            for(uint i = 0; i < chunks; i++)
            {
                // Any zero pointer aborts before a pattern is written, so a partial allocation is
                // never tested.
                if(allocatedMemoryPtr[i] == 0)
                {
                    Result.AddMessage("five7_mem_alloc", "Memory allocation failed! Chunk #: " + i);
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                    return;
                }
            }

            Result.AddMessage("five7_mem_alloc", "Successfully allocated " + (chunks * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES / 1.073741824e+9) + " GB");


            byte[] patternBytes;

            try
            {
                // A conversion exception leaves no pattern to sweep; the chunks already held are
                // freed before returning.
                patternBytes = MemoryHandler.UintArrToByteArr(PatternData.five7Data);
            }
            catch (Exception e2)
            {
                Result.AddMessage("five7_uint2byte", "Conversion of uint[] to byte[] error. Exception: " + e2.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }

            bool successState = false;

            try
            {
                // The pattern entry count is the byte length divided by 4, the size of one uint.
                successState = MemoryHandler.SweepPattern(allocatedMemoryPtr, patternBytes, patternBytes.Length / 4, GenericDiagnostic.CancelationTokenSource.Token);
            }
            catch (Exception e3)
            {
                Result.AddMessage("five7_sweep_pat", "An exception occured while evaluating memory. Exception: " + e3.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            // Skips both pass and fail reporting when cancelled, so only DIAG_OK or DIAG_ERROR
            // from an uncancelled sweep reach the result.
            if(IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            Result.AddMessage("five7_sweep_pat", "Successfully verified memory");

            if(!successState)
            {
                Result.AddMessage("five7_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            else
            {
                Result.AddMessage("five7_final_res", "Memory test success!");
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }
    }

    /// <summary>
    /// Pattern test over PatternData.fiveAData with keys prefixed fivea_; its flow matches
    /// Checker8b10b step for step.
    /// </summary>
    public class FiveA : MemoryDiagnostic
    {
        /// <summary>
        /// Display label "Teste padrão 9"; the description string is what the header logs as
        /// Description.
        /// </summary>
        public FiveA(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(info, "FiveA", 
            "Teste padrão 9", "Write/Verify Memory Test - Pattern: FiveA (0x55555555->0xaaaaaaaa...)", "fivea_test_init", parentDiagnostic) {  }

        public override void Run()
        {
            base.Run();
            if(IsCancelationRequested())
                return;
            // Floors to whole chunks; for example, 4 GiB available at 25 percent with 64 MiB
            // chunks gives 4294967296 × 25 / 6710886400 = 16.
            uint chunks = (uint)(memoryInfo.AvailablePhysical * (ulong)MemoryHandler.TESTED_MEMORY_PERCENTAGE / ((ulong)(100L * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES)));

            nint[] allocatedMemoryPtr;
            try
            {
                // An exception here returns at once, because no pointer array exists to free.
                allocatedMemoryPtr = MemoryHandler.AllocMemoryMarshal(chunks);
            }
            catch (Exception e1)
            {
                Result.AddMessage("fivea_mem_alloc", "Memory allocation error. Exception: " + e1.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            for(uint i = 0; i < chunks; i++)
            {
                if(allocatedMemoryPtr[i] == 0)
                {
                    Result.AddMessage("fivea_mem_alloc", "Memory allocation failed! Chunk #: " + i);
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                    return;
                }
            }

            Result.AddMessage("fivea_mem_alloc", "Successfully allocated " + (chunks * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES / 1.073741824e+9) + " GB");


            byte[] patternBytes;

            try
            {
                // The fiveAData table is the only input that makes this test differ from the
                // others in this group.
                patternBytes = MemoryHandler.UintArrToByteArr(PatternData.fiveAData);
            }
            catch (Exception e2)
            {
                Result.AddMessage("fivea_uint2byte", "Conversion of uint[] to byte[] error. Exception: " + e2.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }

            bool successState = false;

            try
            {
                // SweepPattern's boolean alone decides pass or fail below; its exceptions become
                // DIAG_ERROR with the exception message logged.
                successState = MemoryHandler.SweepPattern(allocatedMemoryPtr, patternBytes, patternBytes.Length / 4, GenericDiagnostic.CancelationTokenSource.Token);
            }
            catch (Exception e3)
            {
                Result.AddMessage("fivea_sweep_pat", "An exception occured while evaluating memory. Exception: " + e3.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            // A cancelled run frees memory here but sets no result code.
            if(IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            Result.AddMessage("fivea_sweep_pat", "Successfully verified memory");

            if(!successState)
            {
                Result.AddMessage("fivea_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            else
            {
                Result.AddMessage("fivea_final_res", "Memory test success!");
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }
    }

    /// <summary>
    /// Pattern test over PatternData.fiveA8Data with keys prefixed fivea8_; allocation, sweep and
    /// cleanup match the other tests in this group.
    /// </summary>
    public class FiveA8 : MemoryDiagnostic
    {
        /// <summary>
        /// Display label "Teste padrão 10" and step key fivea8_test_init are passed to the base
        /// constructor.
        /// </summary>
        public FiveA8(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(info, "FiveA8", 
            "Teste padrão 10", "Write/Verify Memory Test - Pattern: FiveA8 (0x5aa5a55a->0xa55a5aa5->0xa55a5aa5->0x5aa5a55a...)", "fivea8_test_init", parentDiagnostic) { }

        public override void Run()
        {
            base.Run();
            if(IsCancelationRequested())
                return;
            uint chunks = (uint)(memoryInfo.AvailablePhysical * (ulong)MemoryHandler.TESTED_MEMORY_PERCENTAGE / ((ulong)(100L * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES)));

            nint[] allocatedMemoryPtr;
            try
            {
                allocatedMemoryPtr = MemoryHandler.AllocMemoryMarshal(chunks);
            }
            catch (Exception e1)
            {
                Result.AddMessage("fivea8_mem_alloc", "Memory allocation error. Exception: " + e1.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            for(uint i = 0; i < chunks; i++)
            {
                // Reports only the first zero pointer's index, because the return ends the loop.
                if(allocatedMemoryPtr[i] == 0)
                {
                    Result.AddMessage("fivea8_mem_alloc", "Memory allocation failed! Chunk #: " + i);
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                    return;
                }
            }

            Result.AddMessage("fivea8_mem_alloc", "Successfully allocated " + (chunks * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES / 1.073741824e+9) + " GB");


            byte[] patternBytes;

            try
            {
                // The uint table is turned into bytes on each run, not once at construction.
                patternBytes = MemoryHandler.UintArrToByteArr(PatternData.fiveA8Data);
            }
            catch (Exception e2)
            {
                Result.AddMessage("fivea8_uint2byte", "Conversion of uint[] to byte[] error. Exception: " + e2.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }

            bool successState = false;

            try
            {
                successState = MemoryHandler.SweepPattern(allocatedMemoryPtr, patternBytes, patternBytes.Length / 4, GenericDiagnostic.CancelationTokenSource.Token);
            }
            catch (Exception e3)
            {
                Result.AddMessage("fivea8_sweep_pat", "An exception occured while evaluating memory. Exception: " + e3.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            // Cancellation is checked after the sweep so that memory is freed without reporting a
            // pass or a fail.
            if(IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            Result.AddMessage("fivea8_sweep_pat", "Successfully verified memory");

            // Reaching either branch means the sweep ran uncancelled; both finish the result,
            // which brings progress to 2 of 2.
            if(!successState)
            {
                Result.AddMessage("fivea8_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            else
            {
                Result.AddMessage("fivea8_final_res", "Memory test success!");
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }
    }

    /// <summary>
    /// Pattern test over PatternData.justAData with keys prefixed justa_; it repeats the shared
    /// allocate, sweep, check and free sequence.
    /// </summary>
    public class JustA : MemoryDiagnostic
    {
        /// <summary>
        /// Display label "Teste padrão 8"; the label also becomes the parent name in the result
        /// when no parent diagnostic is given.
        /// </summary>
        public JustA(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(info, "JustA", 
            "Teste padrão 8", "Write/Verify Memory Test - Pattern: JustA (0xaaaaaaaa->0xaaaaaaaa...)", "justa_test_init", parentDiagnostic) { }

        public override void Run()
        {
            base.Run();
            if(IsCancelationRequested())
                return;
            // Integer division means a remainder smaller than one chunk is left untested.
            uint chunks = (uint)(memoryInfo.AvailablePhysical * (ulong)MemoryHandler.TESTED_MEMORY_PERCENTAGE / ((ulong)(100L * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES)));

            nint[] allocatedMemoryPtr;
            try
            {
                allocatedMemoryPtr = MemoryHandler.AllocMemoryMarshal(chunks);
            }
            catch (Exception e1)
            {
                Result.AddMessage("justa_mem_alloc", "Memory allocation error. Exception: " + e1.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            for(uint i = 0; i < chunks; i++)
            {
                if(allocatedMemoryPtr[i] == 0)
                {
                    Result.AddMessage("justa_mem_alloc", "Memory allocation failed! Chunk #: " + i);
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                    return;
                }
            }

            Result.AddMessage("justa_mem_alloc", "Successfully allocated " + (chunks * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES / 1.073741824e+9) + " GB");


            byte[] patternBytes;

            try
            {
                // From here on, each exit path frees the chunk array exactly once.
                patternBytes = MemoryHandler.UintArrToByteArr(PatternData.justAData);
            }
            catch (Exception e2)
            {
                Result.AddMessage("justa_uint2byte", "Conversion of uint[] to byte[] error. Exception: " + e2.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }

            bool successState = false;

            try
            {
                successState = MemoryHandler.SweepPattern(allocatedMemoryPtr, patternBytes, patternBytes.Length / 4, GenericDiagnostic.CancelationTokenSource.Token);
            }
            catch (Exception e3)
            {
                Result.AddMessage("justa_sweep_pat", "An exception occured while evaluating memory. Exception: " + e3.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            // Frees memory and returns without a result code when cancelled during or right after
            // the sweep.
            if(IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            Result.AddMessage("justa_sweep_pat", "Successfully verified memory");

            if(!successState)
            {
                Result.AddMessage("justa_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            else
            {
                Result.AddMessage("justa_final_res", "Memory test success!");
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }
    }

    /// <summary>
    /// Pattern test over PatternData.justFiveData with keys prefixed justfive_; its flow matches
    /// Checker8b10b.
    /// </summary>
    public class JustFive : MemoryDiagnostic
    {
        /// <summary>
        /// Display label "Teste padrão 7"; this class and its base set no other state.
        /// </summary>
        public JustFive(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(info, "JustFive", 
            "Teste padrão 7", "Write/Verify Memory Test - Pattern: JustFive (0x55555555->0x55555555...)", "justfive_test_init", parentDiagnostic) { }

        public override void Run()
        {
            base.Run();
            if(IsCancelationRequested())
                return;
            uint chunks = (uint)(memoryInfo.AvailablePhysical * (ulong)MemoryHandler.TESTED_MEMORY_PERCENTAGE / ((ulong)(100L * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES)));

            nint[] allocatedMemoryPtr;
            try
            {
                allocatedMemoryPtr = MemoryHandler.AllocMemoryMarshal(chunks);
            }
            catch (Exception e1)
            {
                Result.AddMessage("justfive_mem_alloc", "Memory allocation error. Exception: " + e1.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            for(uint i = 0; i < chunks; i++)
            {
                // A zero entry means that chunk's allocation failed; the test stops rather than
                // sweeping a partial set.
                if(allocatedMemoryPtr[i] == 0)
                {
                    Result.AddMessage("justfive_mem_alloc", "Memory allocation failed! Chunk #: " + i);
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                    return;
                }
            }

            Result.AddMessage("justfive_mem_alloc", "Successfully allocated " + (chunks * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES / 1.073741824e+9) + " GB");


            byte[] patternBytes;

            try
            {
                patternBytes = MemoryHandler.UintArrToByteArr(PatternData.justFiveData);
            }
            catch (Exception e2)
            {
                Result.AddMessage("justfive_uint2byte", "Conversion of uint[] to byte[] error. Exception: " + e2.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }

            bool successState = false;

            try
            {
                // Passes the entry count, not the byte count: patternBytes.Length / 4.
                successState = MemoryHandler.SweepPattern(allocatedMemoryPtr, patternBytes, patternBytes.Length / 4, GenericDiagnostic.CancelationTokenSource.Token);
            }
            catch (Exception e3)
            {
                Result.AddMessage("justfive_sweep_pat", "An exception occured while evaluating memory. Exception: " + e3.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            // Cancellation path: memory is freed and no pass or fail is recorded.
            if(IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            Result.AddMessage("justfive_sweep_pat", "Successfully verified memory");

            if(!successState)
            {
                Result.AddMessage("justfive_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            else
            {
                Result.AddMessage("justfive_final_res", "Memory test success!");
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }
    }

    /// <summary>
    /// Pattern test over PatternData.justOneData with keys prefixed justone_; it ends the group and
    /// follows the same sequence.
    /// </summary>
    public class JustOne : MemoryDiagnostic
    {
        /// <summary>
        /// Display label "Teste padrão 6" goes to MemoryDiagnostic along with the justone_test_init
        /// step key.
        /// </summary>
        public JustOne(MemoryDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(info, "JustOne", 
            "Teste padrão 6", "Write/Verify Memory Test - Pattern: JustOne (0xffffffff->0xffffffff...)", "justone_test_init", parentDiagnostic) { }

        public override void Run()
        {
            base.Run();
            if(IsCancelationRequested())
                return;
            uint chunks = (uint)(memoryInfo.AvailablePhysical * (ulong)MemoryHandler.TESTED_MEMORY_PERCENTAGE / ((ulong)(100L * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES)));

            nint[] allocatedMemoryPtr;
            try
            {
                // Allocation exceptions are turned into a DIAG_ERROR result rather than passed up
                // to the caller.
                allocatedMemoryPtr = MemoryHandler.AllocMemoryMarshal(chunks);
            }
            catch (Exception e1)
            {
                Result.AddMessage("justone_mem_alloc", "Memory allocation error. Exception: " + e1.Message);
                Result.SetFailLogs("Erro identificado na alocação de memória.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            for(uint i = 0; i < chunks; i++)
            {
                if(allocatedMemoryPtr[i] == 0)
                {
                    Result.AddMessage("justone_mem_alloc", "Memory allocation failed! Chunk #: " + i);
                    Result.SetFailLogs("Erro identificado na alocação de memória.");
                    FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                    return;
                }
            }

            Result.AddMessage("justone_mem_alloc", "Successfully allocated " + (chunks * MemoryHandler.MEMORY_CHUNK_SIZE_BYTES / 1.073741824e+9) + " GB");


            byte[] patternBytes;

            try
            {
                // Conversion failures are reported under the justone_uint2byte key after the
                // allocation is freed.
                patternBytes = MemoryHandler.UintArrToByteArr(PatternData.justOneData);
            }
            catch (Exception e2)
            {
                Result.AddMessage("justone_uint2byte", "Conversion of uint[] to byte[] error. Exception: " + e2.Message);
                Result.SetFailLogs("Erro identificado na conversão de tipo de dado.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }

            bool successState = false;

            try
            {
                successState = MemoryHandler.SweepPattern(allocatedMemoryPtr, patternBytes, patternBytes.Length / 4, GenericDiagnostic.CancelationTokenSource.Token);
            }
            catch (Exception e3)
            {
                Result.AddMessage("justone_sweep_pat", "An exception occured while evaluating memory. Exception: " + e3.Message);
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            // Frees memory without finishing the result, so progress stays at step 1 of 2.
            if(IsCancelationRequested())
            {
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            Result.AddMessage("justone_sweep_pat", "Successfully verified memory");

            if(!successState)
            {
                Result.AddMessage("justone_final_res", "Memory failure detected! Written pattern does not match with verified pattern!");
                Result.SetFailLogs("Erro identificado durante o teste da memória RAM.");
                FinishResults(DiagnosticResult.ResultCodes.DIAG_ERROR);
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                return;
            }
            else
            {
                // Success is the only path that sets DIAG_OK.
                Result.AddMessage("justone_final_res", "Memory test success!");
                MemoryHandler.FreeMemoryMarshal(allocatedMemoryPtr);
                FinishResults(DiagnosticResult.ResultCodes.DIAG_OK);
            }
        }
    }
}
