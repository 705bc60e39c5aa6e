using System.Runtime.InteropServices;

/// <summary>
/// Allocates 256 MB unmanaged chunks and fills, rotates and verifies byte patterns in them.
/// Returned pointers belong to the caller, who frees them with FreeMemoryMarshal.
/// </summary>
public class MemoryHandler
{
    private enum MemProtectionType : uint
    {
        PAGE_READONLY = 0x02,
        PAGE_READWRITE = 0x04,
        PAGE_NOCACHE = 0x200,
    }

    // Representa los tipos de asignación de memoria
    private enum MemAllocType : uint
    {
        MEM_COMMIT = 0x00001000, // Asigna memoria física y reserva espacio
        MEM_RESERVE = 0x00002000, // Reserva espacio en el espacio de direcciones virtuales sin asignar memoria física
        MEM_RESET = 0x00080000,   // Restablece el contenido de la memoria asignada
        MEM_RESET_UNDO = 0x1000000, // Revierte la operación MEM_RESET
    }



    // Representa los tipos de liberación de memoria
    private enum MemFreeType : uint
    {
        MEM_DECOMMIT = 0x00004000, // Libera la memoria física asignada a la región de memoria virtual, manteniendo la reserva
        MEM_RELEASE = 0x00008000, // Libera el espacio reservado en el espacio de direcciones virtuales y la memoria asignada
    }

    // Asigna memoria virtual en el espacio de direcciones del proceso actual
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr VirtualAlloc(
        IntPtr lpAddress, uint dwSize, uint flAllocationType, uint flProtect);

    // Asigna memoria virtual en el espacio de direcciones del proceso actual
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr VirtualAllocEx(
        IntPtr hProcess,  IntPtr lpAddress, uint dwSize, uint flAllocationType, uint flProtect);

    // Bloquea partes de memoria en RAM sin paginar
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool VirtualLock(
        IntPtr lpAddress, uint dwSize);


    [DllImport("kernel32.dll", SetLastError = true)]
    static extern IntPtr GetCurrentProcess();


    // Libera memoria virtual, puede decommitir o liberar completamente
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool VirtualFree(
        IntPtr lpAddress, uint dwSize, uint dwFreeType);

    // Recupera el último error reportado por el sistema
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern ulong GetLastError();

    // Tamaño del chunk de memoria asignado
    public static readonly int MEMORY_CHUNK_SIZE_BYTES = 268435456; //0x10000000 = 268435456 (256 MB)

    public static readonly int TESTED_MEMORY_PERCENTAGE = 80;

    /// <summary>
    /// Only OutOfMemoryException is rewrapped, keeping the original as the inner exception.
    /// </summary>
    public static IntPtr AllocMemoryMarshal(int size)
    {
        //throws OutOfMemoryException
        IntPtr ptr = IntPtr.Zero;
        try
        {
            ptr = Marshal.AllocHGlobal(size);
        }
        catch (OutOfMemoryException outOfMemoryException)
        {
            throw new OutOfMemoryException("There is insufficient memory to satisfy the request: " + outOfMemoryException.Message, outOfMemoryException);
        }
            return ptr;
    }

    //The memoryPtrArray saves the IntPtr memory references
    public static IntPtr[] AllocMemoryMarshal(uint chunks)
    {
        // Every slot starts at IntPtr.Zero so cleanup can tell allocated chunks apart. Example: 4
        // chunks hold 4 × 268435456 bytes = 1 GiB.
        IntPtr[] memoryPtrArray = Enumerable.Repeat(IntPtr.Zero, (int)chunks).ToArray();
        //throws OutOfMemoryException
        try
        {
            for (uint i = 0; i < memoryPtrArray.Length; ++i)
            {
                memoryPtrArray[i] = Marshal.AllocHGlobal(MEMORY_CHUNK_SIZE_BYTES);
            }
        }
        catch (OutOfMemoryException outOfMemoryException)
        {
            // Chunks are allocated in index order, so the first zero slot marks the end of what
            // was allocated.
            for (uint i = 0; i < memoryPtrArray.Length; ++i)
            {
                if (memoryPtrArray[i] == IntPtr.Zero)
                {
                    break;
                }
                Marshal.FreeHGlobal(memoryPtrArray[i]);
            }
            throw new OutOfMemoryException("There is insufficient memory to satisfy the request: " + outOfMemoryException.Message, outOfMemoryException);
        }
        return memoryPtrArray;
    }

    public static void FreeMemoryMarshal(IntPtr memoryPtr)
    {
        Marshal.FreeHGlobal(memoryPtr);
    }

    public static void FreeMemoryMarshal(IntPtr[] memoryPtrArray)
    {
        // Frees every entry, so each one must come from AllocHGlobal, and the same array must not
        // be freed twice.
        for (uint i = 0; i < memoryPtrArray.Length; ++i)
        {
            Marshal.FreeHGlobal(memoryPtrArray[i]);
        }
    }

    private IntPtr AllocMemoryWinAPI(uint size)
    {
        IntPtr allocatedMem = IntPtr.Zero;

        try
        {
            // Allocation with VirtualAllocEx
            allocatedMem = VirtualAllocEx(GetCurrentProcess(), IntPtr.Zero, size, (uint)(MemAllocType.MEM_COMMIT | MemAllocType.MEM_RESERVE), (uint)(MemProtectionType.PAGE_READWRITE | MemProtectionType.PAGE_NOCACHE));

            if (allocatedMem == IntPtr.Zero)
            {
                Console.WriteLine("[VirtualAllocEx] Memory allocation failed!");
            }
            else
            {
                Console.WriteLine("[VirtualAllocEx] Memory allocation succeeded!");
            }

        }
        catch (Exception e)
        {
            Console.WriteLine("A memory allocation error occurred: " + e.Message);
        }

        return allocatedMem;
    }

    private void FreeMemoryWinAPI(IntPtr memoryPtr)
    {
        // With MEM_RELEASE the size must be 0 and the pointer must be the base returned by the
        // allocation.
        VirtualFree(memoryPtr, 0, (uint)MemFreeType.MEM_RELEASE);
    }

    // Method to write a defined pattern to the allocated memory
    public static void WritePattern(IntPtr memoryPtr, byte[] pattern)
    {
        // Fill the entire allocated memory with the specified pattern
        try
        {
            // Only whole copies are written: 268435456 / 256 = 1048576 copies for walkingOnesData.
            // A length that does not divide the chunk leaves a tail unwritten. An empty pattern
            // throws DivideByZeroException, which is rethrown wrapped. memoryPtr must cover at
            // least MEMORY_CHUNK_SIZE_BYTES.
            int contentsTimes = (MEMORY_CHUNK_SIZE_BYTES / pattern.Length);
            for (int i = 0; i < contentsTimes; i++)
            {
                Marshal.Copy(pattern, 0, memoryPtr + (i * pattern.Length), pattern.Length);
            }
        }
        catch (Exception exception)
        {
            throw new Exception("An exception ocurred while writting the pattern to the memory: " + exception.Message, exception);
        }
    }

    public static void WritePattern(IntPtr[] memoryPtrArray, byte[] pattern, CancellationToken cancellationToken)
    {
        // Fill the entire allocated memory with the specified pattern
        try
        {
            int contentsTimes = (MEMORY_CHUNK_SIZE_BYTES / pattern.Length);
            for (uint i = 0; i < memoryPtrArray.Length; ++i)
            {
                // Cancellation returns quietly with memory partly written, so the caller must
                // check the token.
                if (cancellationToken.IsCancellationRequested)
                    return;
                for (int j = 0; j < contentsTimes; j++)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    Marshal.Copy(pattern, 0, memoryPtrArray[i] + (j * pattern.Length), pattern.Length);
                }
            }
        }
        catch (Exception exception)
        {
            throw new Exception("An exception ocurred while writting the pattern to the memory: " + exception.Message, exception);
        }
    }

    // Method to verify that the filled memory content matches the specified pattern
    public static bool VerifyPattern(IntPtr memoryPtr, byte[] pattern)
    {
        byte[] readBuffer = new byte[pattern.Length];

        try
        {
            int contentsTimes = MEMORY_CHUNK_SIZE_BYTES / pattern.Length;
            for (int i = 0; i < contentsTimes; i++)
            {
                Marshal.Copy(memoryPtr + (i * pattern.Length), readBuffer, 0, pattern.Length);

                // Verify that the read buffer matches the expected pattern
                if (!readBuffer.SequenceEqual(pattern))
                {
                    return false; // Mismatch found, data is incorrect
                }
            }
        }
        catch (Exception exception)
        {
            throw new Exception("An exception ocurred while verifying memory contents: " + exception.Message, exception);
        }
        return true; // Match found, data is correct
    }

    public static bool VerifyPattern(IntPtr[] memoryPtrArray, byte[] pattern, CancellationToken cancellationToken)
    {
        byte[] readBuffer = new byte[pattern.Length];
        try
        {
            // Uses the same copy count as WritePattern, so any unwritten tail is never read.
            int contentsTimes = MEMORY_CHUNK_SIZE_BYTES / pattern.Length;
            for (uint i = 0; i < memoryPtrArray.Length; ++i)
            {
                // Cancellation returns false just like a mismatch. Callers can tell them apart
                // only by the token.
                if (cancellationToken.IsCancellationRequested)
                    return false;
                for (int j = 0; j < contentsTimes; j++)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return false;
                    Marshal.Copy(memoryPtrArray[i] + (j * pattern.Length), readBuffer, 0, pattern.Length);

                    // Verify that the read buffer matches the expected pattern
                    if (!readBuffer.SequenceEqual(pattern))
                    {
                        return false; // Mismatch found, data is incorrect
                    }
                }
            }
        }
        catch (Exception exception)
        {
            throw new Exception("An exception ocurred while verifying memory contents: " + exception.Message, exception);
        }
        return true; // Match found, data is correct
    }

    //Sweeps in order to uncover addresses-related issues
    public static bool SweepPattern(IntPtr[] memoryPtrArray, byte[] pattern, int sweeps, CancellationToken cancellationToken)
    {
        try
        {
            // Sweep i rotates the pattern left by 4*i bytes, writes it over every chunk and
            // verifies it before the next sweep. A 256-byte pattern repeats after 64 sweeps. The
            // first mismatch or cancellation returns false.
            for (int i = 0; i < sweeps; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                    return false;
                WritePattern(memoryPtrArray, RotatePattern(pattern, i, false), cancellationToken);
                if (!VerifyPattern(memoryPtrArray, RotatePattern(pattern, i, false), cancellationToken))
                {
                    return false;
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception("An exception ocurred while sweeping the pattern thoughout the memory: " + e.Message, e);
        }
        return true;
    }

    /// <summary>
    /// Rotates by whole 4-byte words, with arrOffset = (offset*4) % length. false moves left
    /// (new[k] = old[(k+arrOffset) % length]) and true moves right. For an 8-byte pattern, offset 1
    /// gives arrOffset 4 and swaps the two words, while offset 2 gives 0 and changes nothing. A
    /// negative offset yields a negative arrOffset and BlockCopy throws.
    /// </summary>
    public static byte[] RotatePattern(byte[] pattern, int offset, bool shiftDir)
    {
        byte[] newPattern = new byte[pattern.Length];
        // Buffer.BlockCopy counts bytes and both arrays are byte[], so the element size is 1.
        int elementSize = 1;
        int arrOffset = (offset * 4) % (pattern.Length);
        if (shiftDir)
        {
            Buffer.BlockCopy(pattern, 0, newPattern, arrOffset * elementSize, (pattern.Length - arrOffset) * elementSize);
            Buffer.BlockCopy(pattern, (pattern.Length - arrOffset) * elementSize, newPattern, 0, arrOffset * elementSize);
        }
        else
        {
            Buffer.BlockCopy(pattern, arrOffset * elementSize, newPattern, 0, (pattern.Length - arrOffset) * elementSize);
            Buffer.BlockCopy(pattern, 0, newPattern, (pattern.Length - arrOffset) * elementSize, arrOffset * elementSize);
        }
        return newPattern;
    }

    // Function to convert uint[] to byte[]
    public static byte[] UintArrToByteArr(uint[] uintArr)
    {
        // BlockCopy copies raw memory, so words come out in machine byte order. On x86, 0x00000001
        // becomes 01 00 00 00.
        byte[] byteArr = new byte[uintArr.Length * 4];
        try
        {
            Buffer.BlockCopy(uintArr, 0, byteArr, 0, uintArr.Length * 4);
        }
        catch ( Exception e ) 
        {
            throw new Exception("An exception ocurred while converting the uint[] to byte[]: " + e.Message, e);
        }
        return byteArr;
    }
}
