/// <summary>
/// Static tables of 32-bit words used as memory test patterns. Each table's byte size (entries × 4)
/// divides the 256 MB chunk size in MemoryHandler, so after UintArrToByteArr a pattern tiles a
/// chunk exactly. RotatePattern then shifts a pattern by one word per sweep. Many tables pair words
/// with their bitwise complements, so every bit is written at both levels.
/// </summary>
public static class PatternData
{
    /// <summary>
    /// 64 words, 256 bytes: a single set bit climbs from bit 0 to bit 31, walks back down to bit 0,
    /// and the table ends with an all-zero word.
    /// </summary>
    public static readonly uint[] walkingOnesData = new uint[] { 
        0x00000001, 0x00000002, 0x00000004, 0x00000008,
        0x00000010, 0x00000020, 0x00000040, 0x00000080,
        0x00000100, 0x00000200, 0x00000400, 0x00000800,
        0x00001000, 0x00002000, 0x00004000, 0x00008000,
        0x00010000, 0x00020000, 0x00040000, 0x00080000,
        0x00100000, 0x00200000, 0x00400000, 0x00800000,
        0x01000000, 0x02000000, 0x04000000, 0x08000000,
        0x10000000, 0x20000000, 0x40000000, 0x80000000,
        0x40000000, 0x20000000, 0x10000000, 0x08000000,
        0x04000000, 0x02000000, 0x01000000, 0x00800000,
        0x00400000, 0x00200000, 0x00100000, 0x00080000,
        0x00040000, 0x00020000, 0x00010000, 0x00008000,
        0x00004000, 0x00002000, 0x00001000, 0x00000800,
        0x00000400, 0x00000200, 0x00000100, 0x00000080,
        0x00000040, 0x00000020, 0x00000010, 0x00000008,
        0x00000004, 0x00000002, 0x00000001, 0x00000000
    };

    /// <summary>
    /// 128 words, 512 bytes, in pairs: each single-bit word is followed by its complement while the
    /// bit walks up to 31 and back down. The last pair is 0 and 0xFFFFFFFF.
    /// </summary>
    public static readonly uint[] walkingInvOnesData = new uint[]
    {
        0x00000001, 0xFFFFFFFE, 0x00000002, 0xFFFFFFFD,
        0x00000004, 0xFFFFFFFB, 0x00000008, 0xFFFFFFF7,
        0x00000010, 0xFFFFFFEF, 0x00000020, 0xFFFFFFDF,
        0x00000040, 0xFFFFFFBF, 0x00000080, 0xFFFFFF7F,
        0x00000100, 0xFFFFFEFF, 0x00000200, 0xFFFFFDFF,
        0x00000400, 0xFFFFFBFF, 0x00000800, 0xFFFFF7FF,
        0x00001000, 0xFFFFEFFF, 0x00002000, 0xFFFFDFFF,
        0x00004000, 0xFFFFBFFF, 0x00008000, 0xFFFF7FFF,
        0x00010000, 0xFFFEFFFF, 0x00020000, 0xFFFDFFFF,
        0x00040000, 0xFFFBFFFF, 0x00080000, 0xFFF7FFFF,
        0x00100000, 0xFFEFFFFF, 0x00200000, 0xFFDFFFFF,
        0x00400000, 0xFFBFFFFF, 0x00800000, 0xFF7FFFFF,
        0x01000000, 0xFEFFFFFF, 0x02000000, 0xFDFFFFFF,
        0x04000000, 0xFBFFFFFF, 0x08000000, 0xF7FFFFFF,
        0x10000000, 0xEFFFFFFF, 0x20000000, 0xDFFFFFFF,
        0x40000000, 0xBFFFFFFF, 0x80000000, 0x7FFFFFFF,
        0x40000000, 0xBFFFFFFF, 0x20000000, 0xDFFFFFFF,
        0x10000000, 0xEFFFFFFF, 0x08000000, 0xF7FFFFFF,
        0x04000000, 0xFBFFFFFF, 0x02000000, 0xFDFFFFFF,
        0x01000000, 0xFEFFFFFF, 0x00800000, 0xFF7FFFFF,
        0x00400000, 0xFFBFFFFF, 0x00200000, 0xFFDFFFFF,
        0x00100000, 0xFFEFFFFF, 0x00080000, 0xFFF7FFFF,
        0x00040000, 0xFFFBFFFF, 0x00020000, 0xFFFDFFFF,
        0x00010000, 0xFFFEFFFF, 0x00008000, 0xFFFF7FFF,
        0x00004000, 0xFFFFBFFF, 0x00002000, 0xFFFFDFFF,
        0x00001000, 0xFFFFEFFF, 0x00000800, 0xFFFFF7FF,
        0x00000400, 0xFFFFFBFF, 0x00000200, 0xFFFFFDFF,
        0x00000100, 0xFFFFFEFF, 0x00000080, 0xFFFFFF7F,
        0x00000040, 0xFFFFFFBF, 0x00000020, 0xFFFFFFDF,
        0x00000010, 0xFFFFFFEF, 0x00000008, 0xFFFFFFF7,
        0x00000004, 0xFFFFFFFB, 0x00000002, 0xFFFFFFFD,
        0x00000001, 0xFFFFFFFE, 0x00000000, 0xFFFFFFFF
    };

    /// <summary>
    /// Word-for-word complement of walkingOnesData: a single cleared bit walks up and back, ending
    /// with an all-set word.
    /// </summary>
    public static readonly uint[] walkingZerosData = new uint[]
    {
        0xFFFFFFFE, 0xFFFFFFFD, 0xFFFFFFFB, 0xFFFFFFF7,
        0xFFFFFFEF, 0xFFFFFFDF, 0xFFFFFFBF, 0xFFFFFF7F,
        0xFFFFFEFF, 0xFFFFFDFF, 0xFFFFFBFF, 0xFFFFF7FF,
        0xFFFFEFFF, 0xFFFFDFFF, 0xFFFFBFFF, 0xFFFF7FFF,
        0xFFFEFFFF, 0xFFFDFFFF, 0xFFFBFFFF, 0xFFF7FFFF,
        0xFFEFFFFF, 0xFFDFFFFF, 0xFFBFFFFF, 0xFF7FFFFF,
        0xFEFFFFFF, 0xFDFFFFFF, 0xFBFFFFFF, 0xF7FFFFFF,
        0xEFFFFFFF, 0xDFFFFFFF, 0xBFFFFFFF, 0x7FFFFFFF,
        0xBFFFFFFF, 0xDFFFFFFF, 0xEFFFFFFF, 0xF7FFFFFF,
        0xFBFFFFFF, 0xFDFFFFFF, 0xFEFFFFFF, 0xFF7FFFFF,
        0xFFBFFFFF, 0xFFDFFFFF, 0xFFEFFFFF, 0xFFF7FFFF,
        0xFFFBFFFF, 0xFFFDFFFF, 0xFFFEFFFF, 0xFFFF7FFF,
        0xFFFFBFFF, 0xFFFFDFFF, 0xFFFFEFFF, 0xFFFFF7FF,
        0xFFFFFBFF, 0xFFFFFDFF, 0xFFFFFEFF, 0xFFFFFF7F,
        0xFFFFFFBF, 0xFFFFFFDF, 0xFFFFFFEF, 0xFFFFFFF7,
        0xFFFFFFFB, 0xFFFFFFFD, 0xFFFFFFFE, 0xFFFFFFFF
    };

    /// <summary>
    /// 4294967295 is uint.MaxValue, so the words alternate all clear and all set. For any two-word
    /// table, RotatePattern gives offsets 0, 4, 0, … bytes, swapping the word order on every other
    /// sweep.
    /// </summary>
    public static readonly uint[] oneZeroData = new uint[] { 0, 4294967295 };

    public static readonly uint[] justZeroData = new uint[] { 0, 0 };

    public static readonly uint[] justOneData = new uint[] { 4294967295, 4294967295 };

    /// <summary>
    /// 1431655765 and 2863311530 add up to 4294967295 and are each other's complement. justFiveData
    /// and justAData therefore fill memory with opposite bit levels, and fiveAData alternates them.
    /// </summary>
    public static readonly uint[] justFiveData = new uint[] { 1431655765, 1431655765 };

    public static readonly uint[] justAData = new uint[] { 2863311530, 2863311530 };

    public static readonly uint[] fiveAData = new uint[] { 1431655765, 2863311530 };

    /// <summary>
    /// Two complementary words arranged first, second, second, first, so the two 8-byte halves of
    /// this 16-byte pattern hold the words in opposite order.
    /// </summary>
    public static readonly uint[] fiveA8Data = new uint[] { 1520805210, 2774162085, 2774162085, 1520805210 };

    public static readonly uint[] long8b10bData = new uint[] { 370546198, 370546198 };

    public static readonly uint[] short8b10bData = new uint[] { 3048584629, 3048584629 };

    /// <summary>
    /// Again a word and its complement, summing to 4294967295.
    /// </summary>
    public static readonly uint[] checker8b10bData = new uint[] { 3048584629, 1246382666 };

    /// <summary>
    /// The two words exceed 1431655765 by 2 and by 131072.
    /// </summary>
    public static readonly uint[] five7Data = new uint[] { 1431655767, 1431786837 };

    /// <summary>
    /// 131074 and 4294836221 are complements, summing to 4294967295.
    /// </summary>
    public static readonly uint[] zero2fdData = new uint[] { 131074, 4294836221 };
}
