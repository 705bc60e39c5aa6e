/*
 * Queries the processor through X86Base's CPUID call and turns selected register bits into a
 * dictionary of named flags. It reads four leaves in a fixed order: 0 for the vendor, 1 for the
 * main features, 7 subleaf 0 for extended features, and 0x80000001 for the extended set. The
 * vendor checks from leaf 0 are kept and used to mask several later flags. Those flags therefore
 * report false on any processor that matches neither vendor check. Without X86Base support the
 * method throws rather than returning a partial dictionary.
 */
using System.Collections.Generic;
using System.Runtime.Intrinsics.X86;

public class CpuFeatureDetection
{

    /// <summary>
    /// Detects the CPU features available on the current processor.
    /// </summary>
    /// <returns>
    /// A dictionary where each key is the name of a CPU feature, and the value is a boolean indicating whether that feature is supported.
    /// </returns>
    /// <exception cref="PlatformNotSupportedException">Thrown if the X86Base intrinsic is not supported on the current platform.</exception>

    public static Dictionary<string, bool> GetCpuFeatures()
    {
        // Filled only on the supported path, where every key below is written unconditionally, so
        // callers can index any of them without checking for a missing key.
        var features = new Dictionary<string, bool>();

        if (X86Base.IsSupported)
        {
            // Descriptor s
            var (eax, ebx, ecx, edx) = X86Base.CpuId(0, 0);
            // Leaf 0 returns the vendor identity split across ebx, edx and ecx. Each check
            // requires all three registers to equal its own fixed constants, so at most one of the
            // two flags is true.
            bool isAuthenticAmd = ebx == 0x68747541U && ecx == 0x444D4163U && edx == 0x69746E65U;
            bool isGenuineIntel = ebx == 0x756E6547U && ecx == 0x6C65746EU && edx == 0x49656E69U;
            features["isAuthenticAmd"] = isAuthenticAmd;
            features["isGenuineIntel"] = isGenuineIntel;

            // Function 1h - Main Features
            (eax, ebx, ecx, edx) = X86Base.CpuId(1, 0);
            // Each flag masks one bit. For example, ecx = 0x00180000 sets bits 19 and 20, so SSE41
            // and SSE42 are true while SSE3 (bit 0) is false.
            features["SSE3"] = (ecx & (1 << 0)) != 0;
            features["PCLMULQDQ"] = (ecx & (1 << 1)) != 0;
            features["MONITOR"] = (ecx & (1 << 3)) != 0;
            features["SSSE3"] = (ecx & (1 << 9)) != 0;
            features["FMA"] = (ecx & (1 << 12)) != 0;
            features["CMPXCHG16B"] = (ecx & (1 << 13)) != 0;
            features["SSE41"] = (ecx & (1 << 19)) != 0;
            features["SSE42"] = (ecx & (1 << 20)) != 0;
            features["MOVBE"] = (ecx & (1 << 22)) != 0;
            features["POPCNT"] = (ecx & (1 << 23)) != 0;
            features["AES"] = (ecx & (1 << 25)) != 0;
            features["XSAVE"] = (ecx & (1 << 26)) != 0;
            features["OSXSAVE"] = (ecx & (1 << 27)) != 0;
            features["AVX"] = (ecx & (1 << 28)) != 0;
            features["F16C"] = (ecx & (1 << 29)) != 0;
            features["RDRAND"] = (ecx & (1 << 30)) != 0;

            features["MSR"] = (edx & (1 << 5)) != 0;
            features["CX8"] = (edx & (1 << 8)) != 0;
            features["SEP"] = (edx & (1 << 11)) != 0;
            features["CMOV"] = (edx & (1 << 15)) != 0;
            features["CLFSH"] = (edx & (1 << 19)) != 0;
            features["MMX"] = (edx & (1 << 23)) != 0;
            features["FXSR"] = (edx & (1 << 24)) != 0;
            features["SSE"] = (edx & (1 << 25)) != 0;
            features["SSE2"] = (edx & (1 << 26)) != 0;

            // Function 7h - Extended Features
            (eax, ebx, ecx, edx) = X86Base.CpuId(7, 0);
            features["FSGSBASE"] = (ebx & (1 << 0)) != 0;
            features["BMI1"] = (ebx & (1 << 3)) != 0;
            // HLE and RTM come from leaf 7 but are forced to false unless the Intel vendor check
            // passed.
            features["HLE"] = isGenuineIntel && (ebx & (1 << 4)) != 0;
            features["AVX2"] = (ebx & (1 << 5)) != 0;
            features["BMI2"] = (ebx & (1 << 8)) != 0;
            features["ERMS"] = (ebx & (1 << 9)) != 0;
            features["INVPCID"] = (ebx & (1 << 10)) != 0;
            features["RTM"] = isGenuineIntel && (ebx & (1 << 11)) != 0;
            features["AVX512F"] = (ebx & (1 << 16)) != 0;
            features["RDSEED"] = (ebx & (1 << 18)) != 0;
            features["ADX"] = (ebx & (1 << 19)) != 0;
            features["AVX512PF"] = (ebx & (1 << 26)) != 0;
            features["AVX512ER"] = (ebx & (1 << 27)) != 0;
            features["AVX512CD"] = (ebx & (1 << 28)) != 0;
            features["SHA"] = (ebx & (1 << 29)) != 0;
            features["PREFETCHWT1"] = (ecx & (1 << 0)) != 0;

            // Function 80000001h - More Features
            (eax, ebx, ecx, edx) = X86Base.CpuId(unchecked((int)0x80000001), 0);
            features["LAHF"] = (ecx & (1 << 0)) != 0;
            // LZCNT and ABM test the same bit 5 of ecx, and the vendor check decides which name
            // reports it, so at most one of them is true.
            features["LZCNT"] = isGenuineIntel && (ecx & (1 << 5)) != 0;
            features["ABM"] = isAuthenticAmd && (ecx & (1 << 5)) != 0;
            features["SSE4a"] = isAuthenticAmd && (ecx & (1 << 6)) != 0;
            features["FMA4"] = isAuthenticAmd && (ecx & (1 << 16)) != 0;
            features["XOP"] = isAuthenticAmd && (ecx & (1 << 11)) != 0;
            features["TBM"] = isAuthenticAmd && (ecx & (1 << 21)) != 0;
            features["SYSCALL"] = isGenuineIntel && (edx & (1 << 11)) != 0;
            features["MMXEXT"] = isAuthenticAmd && (edx & (1 << 22)) != 0;
            features["RDTSCP"] = isGenuineIntel && (edx & (1 << 27)) != 0;
            features["3DNOWEXT"] = isAuthenticAmd && (edx & (1 << 30)) != 0;
            // 1 << 31 is int.MinValue, so the mask still selects only the top bit of the signed
            // edx value.
            features["3DNOW"] = isAuthenticAmd && (edx & (1 << 31)) != 0;
        }
        else
        {
            throw new PlatformNotSupportedException("X86Base is not supported on this platform.");
        }

        return features;
    }
}
