/*
 * Tests video memory through OpenCL by filling a 2 GiB device buffer with each value of each named
 * pattern and reading it back in 1 MiB chunks, stopping at the first mismatch. The constructor
 * loads the OpenCL API and records a failure in isOpenClDetected instead of throwing. Run takes
 * the first platform and its first GPU, creates a context, buffer and command queue, and compiles
 * a kernel that stores one uint per work item. For every value it then calls WritePattern and
 * VerifyPattern in turn. Stop may release the buffer and queue while Run holds them, guarded by
 * releaseBuffer.
 */
using System;
using Silk.NET.OpenCL;
using System.Runtime.InteropServices;

namespace ModuleDiagnostic
{
    /// <summary>
    /// VideoMemory diagnostic class.
    /// </summary>
    public class VideoMemory : GenericDiagnostic
    {
        /// <summary>
        /// Shared failure text for the setup steps, from context creation through program build.
        /// </summary>
        private static readonly string ERROR_INIT_GRAPHIC_TEST="Erro identificado ao iniciar o teste gráfico.";

        private readonly VideoDeviceInfo videoInfo;
        /// <summary>
        /// Stays null when GetApi threw; Run checks this before making any OpenCL call.
        /// </summary>
        private readonly CL cl;
        /// <summary>
        /// The context, buffer and queue are fields rather than locals so that Stop can release the
        /// buffer and queue from outside Run.
        /// </summary>
        private nint context;
        private nint buffer;
        private nint commands;
        /// <summary>
        /// Bytes per read-back call: 1,048,576, which is 262,144 uints.
        /// </summary>
        private const long ChunkBlockSize = 1024 * 1024;
        /// <summary>
        /// Cleared only by the constructor's catch block.
        /// </summary>
        private readonly bool isOpenClDetected = true;
        /// <summary>
        /// True only between queue creation and Run's own release, so Stop releases only in that
        /// window.
        /// </summary>
        private bool releaseBuffer = false;
        /// <summary>
        /// Insertion order is the test order. With 15 entries, Progress.Steps becomes 15, one per
        /// pattern.
        /// </summary>
        private readonly Dictionary<string, uint[]> patternDictionary =
            new() {
                {"Walking Ones Data", PatternData.walkingOnesData},
                {"Walking Inverted Ones Data", PatternData.walkingInvOnesData},
                {"Walking Zeros Data", PatternData.walkingZerosData},
                {"One Zero Data",PatternData.oneZeroData},
                {"Just Zero Data",PatternData.justZeroData},
                {"Just One Data",PatternData.justOneData},
                {"Just Five Data",PatternData.justFiveData},
                {"Just 'A' Data",PatternData.justAData},
                {"Five 'A' Data",PatternData.fiveAData},
                {"Five 'A8' Data",PatternData.fiveA8Data},
                {"Long 8b10b Data",PatternData.long8b10bData},
                {"Short 8b10b Data",PatternData.short8b10bData},
                {"Checker 8b10b Data",PatternData.checker8b10bData},
                {"Five7 Data",PatternData.five7Data},
                {"Zero2fd Data",PatternData.zero2fdData}
            };

        /// <summary>
        /// 2,147,483,648 bytes, or 2 GiB; the whole buffer is requested at this size.
        /// </summary>
        private readonly long MemoryToBeTested = 2147483648;


        /// <summary>
        /// Constructor of the VideoMemory diagnostic class.
        /// </summary>
        /// <param name="info">VideoDeviceInfo containing parameters about the requested video device.</param>
        /// <param name="parentDiagnostic">The parent diagnostic object forwarded to this diagnostic.</param>
        public VideoMemory(VideoDeviceInfo info, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            Name = "VideoMemory";
            DisplayName = "Verificações de Memória de Vídeo";
            Description = "Checks the video memory integrity.";
            // One progress step per pattern, counted when that pattern starts.
            Progress.Steps = patternDictionary.Count;
            Result.SetDiagnosticInfo(parentDiagnostic?.GetName() ?? DisplayName, DisplayName, info.DisplayName);
            videoInfo = info;

            try
            {
                // A failure here is kept in videoInfo.ErrorMessage and reported by Run, rather
                // than escaping the constructor.
                cl = CL.GetApi();
            }
            catch (Exception ex)
            {
                isOpenClDetected = false;
                videoInfo.ErrorMessage = "An exception occurred while fetching OpenCL API: " + ex.Message;
            }
        }

        /// <summary>
        /// Start the execution of the diagnostic,
        /// </summary>
        public override unsafe void Run()
        {
            Result.Start(LogFile);
            Result.AddMessage("Starting Video Memory Diagnostic");
            Result.AddMessage("Card Name: " + videoInfo.VideoCardName);
            Result.AddMessage("Memory Size (Bytes): " + videoInfo.VideoMemory);
            Result.AddMessage("Horizontal Resolution: " + videoInfo.CurrentHorizontalResolution);
            Result.AddMessage("Vertical Resolution: " + videoInfo.CurrentVerticalResolution);
            Result.AddMessage("Refresh Rate: " + videoInfo.CurrentRefreshRate);
            
            if (IsCancelationRequested()) return;
            if (!isOpenClDetected || cl == null)
            {
                Result.AddMessage("An error occurred during 'VideoMemory Diagnostic' object creation: " + videoInfo.ErrorMessage);
                Result.AddMessage("Please make sure that there is a valid OpenCL installation!");
                Result.AddMessage("In addition, you may verify if 'opencl.dll' is available in C:\\Windows\\System32).");
                Result.SetFailLogs("Erro identificado ao executar teste de vídeo.");
                Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                return;
            }

            // One work item per uint: 2147483648 / 4 = 536,870,912 items, each writing 4 bytes,
            // which covers the whole buffer.
            long numberOfLoops = MemoryToBeTested / 4;
            // Starts false, so a run that never reaches a verified pattern ends as an error at the
            // final Finish.
            bool memoryOk = false;

            try
            {
                nint platform;
                // Uses only the first platform and, on it, only the first GPU device.
                cl.GetPlatformIDs(1, &platform, null);
                nint device;
                cl.GetDeviceIDs(platform, DeviceType.Gpu, 1, &device, null);

                // Zero-terminated property list that selects the chosen platform.
                nint[] properties = [(nint)CLEnum.ContextPlatform, platform, IntPtr.Zero];

                // Pinned so the pointer stays valid while CreateContext reads the list.
                fixed (nint* propertiesPtr = properties)
                {
                    int err;
                    context = cl.CreateContext(propertiesPtr, 1, &device, null, null, &err);
                    if (err != 0)
                    {
                        Result.AddMessage($"Failed to create context: {err}");
                        Result.SetFailLogs(ERROR_INIT_GRAPHIC_TEST);
                        Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                        return;
                    }

                    // Read-write buffer of the full test size, with no host memory attached.
                    buffer = cl.CreateBuffer(context, MemFlags.ReadWrite, (nuint)MemoryToBeTested, null, &err);
                    if (err != 0)
                    {
                        Result.AddMessage($"Failed to create buffer: {err}");
                        Result.SetFailLogs(ERROR_INIT_GRAPHIC_TEST);
                        Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                        return;
                    }

                    // Properties 0 give an in-order queue, so the kernel runs before each read is
                    // queued behind it.
                    commands = cl.CreateCommandQueue(context, device, (CommandQueueProperties)0, &err);
                    if (err != 0)
                    {
                        Result.AddMessage($"Failed to create command queue: {err}");
                        Result.SetFailLogs(ERROR_INIT_GRAPHIC_TEST);
                        Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                        return;
                    }
                    // Set only after both the buffer and the queue exist, so Stop never releases a
                    // handle that was not created.
                    releaseBuffer = true;

                    // Each work item writes the pattern at its own global id, so a global size of
                    // numberOfLoops fills every uint of the buffer.
                    string programSource = @"
                __kernel void memTestKernel(__global uint* data, uint pattern)
                {
                    ulong id = get_global_id(0);
                    data[id] = pattern;
                }";

                    // Copied to unmanaged ANSI memory for the byte** argument and freed once the
                    // program object has been created.
                    IntPtr programSourcePtr = Marshal.StringToHGlobalAnsi(programSource);
                    // Character count equals byte count because the source is plain ASCII.
                    nuint programSourceLength = (nuint)programSource.Length;

#pragma warning disable
                    var program = cl.CreateProgramWithSource(context, 1, (byte**)&programSourcePtr, &programSourceLength, &err);
#pragma warning restore

                    Marshal.FreeHGlobal(programSourcePtr);

                    if (err != 0)
                    {
                        Result.AddMessage($"Failed to create program: {err}");
                        Result.SetFailLogs(ERROR_INIT_GRAPHIC_TEST);
                        Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                        return;
                    }

                    err = cl.BuildProgram(program, 1, &device, (byte*)null, null, null);
                    if (err != 0)
                    {
                        Result.AddMessage($"Failed to build program: {err}");
                        Result.SetFailLogs(ERROR_INIT_GRAPHIC_TEST);
                        Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                        return;
                    }

                    // The name must match the kernel function in programSource exactly.
                    var kernel = cl.CreateKernel(program, "memTestKernel", &err);
                    if (err != 0)
                    {
                        Result.AddMessage($"Failed to create kernel: {err}");
                        Result.SetFailLogs("Erro identificado ao testar as informações gráficas.");
                        Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                        return;
                    }

                    foreach (var pattern in patternDictionary)
                    {
                        // Returning on cancel leaves the kernel, program and context unreleased,
                        // while Stop's flag check covers the buffer and queue.
                        if (IsCancelationRequested()) return;
                        var patternName = pattern.Key;
                        var patternArray = pattern.Value;
                        Result.AddMessage($"Running '{patternName}' pattern");
                        // Counted when the pattern starts, so progress also advances for a pattern
                        // that then fails.
                        Progress.CurrentStep += 1;
                        foreach (var patternData in patternArray)
                        {
                            if (IsCancelationRequested()) return;
                            // A value that could not be written fails without reading the
                            // buffer back.
                            memoryOk = WritePattern(cl, commands, kernel, buffer, numberOfLoops, patternData)
                                && VerifyPattern(cl, commands, buffer, MemoryToBeTested, patternData);
                            // The inner break skips the remaining values of this pattern, and the
                            // outer one below skips the remaining patterns.
                            if (!memoryOk)
                            {
                                break;
                            }
                        }
                        if (!memoryOk)
                        {
                            break;
                        }
                    }
                    // Released here, and the flag is cleared so a later Stop does not release the
                    // buffer and queue again. The kernel, program and context go too.
                    cl.ReleaseMemObject(buffer);
                    cl.ReleaseCommandQueue(commands);
                    releaseBuffer = false;
                    cl.ReleaseKernel(kernel);
                    cl.ReleaseProgram(program);
                    cl.ReleaseContext(context);
                }
            }
            catch (Exception ex)
            {
                Result.AddMessage($"Error during 'VideoMemory Diagnostic' execution: {ex.Message}");
                Result.SetFailLogs("Erro identificado ao executar teste de vídeo.");
                Result.Finish();
            }

            // For example, all 15 patterns verified leaves memoryOk true and gives OK; any failed
            // write, failed read or mismatch gives an error.
            var resultCode = memoryOk ? DiagnosticResult.ResultCodes.DIAG_OK : DiagnosticResult.ResultCodes.DIAG_ERROR;
            Result.Finish(resultCode);
        }

        /// <summary>
        /// Stop current diagnostic.
        /// </summary>
        public override void Stop()
        {
            // The base stop runs first. The OpenCL release happens only if Run created the buffer
            // and queue and has not released them yet, and clearing the flag blocks a second
            // release.
            base.Stop();
            if (cl == null) return;
            if (!releaseBuffer) return;
            cl.ReleaseMemObject(buffer);
            cl.ReleaseCommandQueue(commands);
            releaseBuffer = false;
        }

        private unsafe bool WritePattern(CL cl, nint commands, nint kernel, nint buffer, long dataSize, uint pattern)
        {
            // Argument 0 is the buffer handle passed by address, as OpenCL expects for memory
            // objects; argument 1 is the uint pattern value.
            cl.SetKernelArg(kernel, 0, (nuint)nint.Size, &buffer);
            cl.SetKernelArg(kernel, 1, sizeof(uint), &pattern);

            // dataSize here counts work items, that is uints, not bytes.
            nuint globalSize = (nuint)dataSize;
            // A null local size lets the runtime choose the work-group size.
            int err = cl.EnqueueNdrangeKernel(commands, kernel, 1, null, &globalSize, null, 0, null, null);
            // On an enqueue error the result is finished here and false is returned, so Run skips
            // verification.
            if (err != 0)
            {
                Result.AddMessage($"Failed to enqueue NDRange kernel: {err}");
                Result.SetFailLogs("Erro identificado ao testar as informações gráficas.");
                Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }
            else
                cl.Finish(commands);
            return err == 0;
        }

        private unsafe bool VerifyPattern(CL cl, nint commands, nint buffer, long dataSize, uint pattern)
        {
            // One reusable 1 MiB host chunk, pinned for the whole read-back so the native read can
            // write into it.
            uint[] data = new uint[ChunkBlockSize / 4];
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            IntPtr dataPointer = handle.AddrOfPinnedObject();
            bool memoryOk = true;

            // Also ends once a mismatch is found; when every value matches, 2 GiB / 1 MiB = 2048
            // reads are made.
            for (long offset = 0; offset < dataSize && memoryOk; offset += ChunkBlockSize)
            {
                // The last chunk is shorter when dataSize is not a multiple of the chunk size.
                var readLength = Math.Min(ChunkBlockSize, dataSize - offset);

                // The read is blocking (true), so the chunk is filled when the call returns.
                int err = cl.EnqueueReadBuffer(commands, buffer, true, (nuint)offset, (nuint)readLength, (void*)dataPointer, 0, null, null);
                if (err != 0)
                {
                    Result.AddMessage($"Failed to read buffer from VRAM: {err}");
                    Result.SetFailLogs("Erro identificado ao acessar a memória de vídeo.");
                    Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    // The pin is released on the error path as well before returning.
                    handle.Free();
                    return false;
                }
                // Converts bytes to uints; any trailing bytes beyond a multiple of 4 are not
                // compared.
                var uintCount = readLength / 4;
                // Verify the data
                for (var i = 0; i < uintCount; i++)
                {
                    if (data[i] != pattern)
                    {
                        // The reported index is a byte offset: the chunk offset plus 4 per uint.
                        // For example, uint 3 of the second chunk gives 1048576 + 12 = 1048588.
                        Result.AddMessage($"Error at index {offset + (i * 4)}: expected 0x{pattern:X8}, but got 0x{data[i]:X8}");
                        memoryOk = false;
                        // Only the first mismatch is logged, and the outer loop condition then
                        // stops further reads.
                        break;
                    }
                }
            }
            handle.Free();
            return memoryOk;
        }
    }
}
