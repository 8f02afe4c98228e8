/*
 * Holds the byte patterns that ScanForBytes uses to locate game routines, each paired with a skip
 * list, along with the addresses found for them. Each skip entry is a zero-based index into its
 * own pattern and must stay below that pattern's length, so a pattern and its skip list have to be
 * changed together. A skipped slot matches any byte, whatever placeholder value the pattern holds
 * there. The address fields start at 0 until they are assigned.
 */
namespace ObriVia.Injected.Shared
{
  public static class BytesAndAddresses
  {
    // The address here gets dynamically filled out whenever the module loads.
    public static long InputFunctionAddress;
    public static long CameraControlAddress;
    public static long CalculateHitboxAddress;
    public static long CalculateHurtboxAddress;
    public static long FrameAdvantageAddress;
    public static long SpeedControlAddress;
    public static long PlayerPositionAddress;
    public static long ChargeAddress;

    /// <summary>
    /// Unlike the other patterns this one is not readonly, so the field can be reassigned; the
    /// trailing numbers in its comments count from 1, and the pattern is 31 bytes long.
    /// </summary>
    public static byte[] HitBoxSearchBytes =
    {
      // header:                                                                      1
      0x48, 0x89, 0x5C, 0x24, 0x10,       // mov[rsp + 10], rbx                       6
      0x57,                               // push rdi                                 7
      0x48, 0x83, 0xEC, 0x10,             // sub rsp, 10                              11
      0xF3, 0x0F, 0x10, 0x1D, 0x00, 0x00, 0x00, 0x00,  // movss xmm3,[PTR]        19

      0x49, 0x8B, 0xD8,                   // mov rbx,r8                               22
      0x48, 0x8B, 0xFA,                   // mov rdi,rdx                              25
      0x4C, 0x8D, 0x91, 0xA0, 0x0F, 0x00, 0x00, // lea r10, [rcx + FA0]                 32
    };

    /// <summary>
    /// Indices 14 to 17 are the four zero bytes of the [PTR] operand, so any value there matches.
    /// </summary>
    public static int[] HitBoxSkipBytes = { 14, 15, 16, 17 };

    /// <summary>
    /// 32 bytes long; the trailing numbers in the comments again count from 1.
    /// </summary>
    public static readonly byte[] HurtBoxSearchBytes =
    {
      // header:                                                                      1
      0x48, 0x89, 0x5C, 0x24, 0x10,       // mov[rsp + 10], rbx                       6
      0x48, 0x89, 0x74, 0x24, 0x18,       // mov[rsp + 18], rsi                       11
      0x57,                               // push rdi                                 12
      0x48, 0x83, 0xEC, 0x10,             // sub rsp, 10                              16

      0xF3, 0x0F, 0x10, 0x1D, 0x00, 0x00, 0x00, 0x00,  // movss xmm3,[PTR]        24
      0x41, 0x8B, 0xF1,                   // mov esi, r9d                             27
      0x49, 0x8B, 0xD8,                   // mov rbx,r8                               30
      0x48, 0x8B, 0xFA                    // mov rdi,rdx                              33
    };

    /// <summary>
    /// As in the hitbox pattern, indices 19 to 22 are the four zero bytes of the [PTR] operand.
    /// </summary>
    public static readonly int[] HurtBoxSkipBytes = { 19, 20, 21, 22 };

    public static readonly byte[] InputFunctionSearchBytes =
    {
      // head
      0xCC, 0xCC, 0xCC, 0x48, 0x83, 0xEC, 0x28, 0x48, // 8 bytes offset
      0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
      0x48, 0x33, 0xC4, 0x48, 0x89, 0x44,
      0x24, 0x10, 0x8B, 0x81, 0xF0, 0x00, 0x00, 0x00,
      0x33, 0xD2, 0x4C, 0x8B, 0xD9, 0x48, 0x89, 0x14,
      0x24, 0x48, 0x89, 0x54, 0x24, 0x08, 0x85, 0xC0
    };

    /// <summary>
    /// Indices 8 to 13 are the six zero placeholders on the second row of the pattern.
    /// </summary>
    public static readonly int[] InputFunctionSkipBytes = { 8, 9, 10, 11, 12, 13 };

    public static readonly byte[] CameraSearchBytes = {
      // header
      0x48, 0x89, 0x4C, 0x24, 0x08, 0x55, 0x53, 0x57,
      0x41, 0x56, 0x48, 0x8D, 0xAC, 0x24, 0x58, 0xFE,
      0xFF, 0xFF, 0x48, 0x81, 0xEC, 0xA8, 0x02, 0x00,
      0x00, 0x48, 0x89, 0xB4, 0x24, 0xA0, 0x02, 0x00,
      0x00, 0x48, 0x8B, 0xF1, 0x48, 0x8D, 0x55, 0x00,
      0x48, 0x81, 0xC1, 0xE0, 0x00, 0x00, 0x00, 0x45,
      0x33, 0xC0, 0xE8, 0x09, 0x74, 0xFD, 0xFF, 0x48
    };

    /// <summary>
    /// Ignores index 39 and indices 51 to 54; the skipped bytes at 51 to 54 are non-zero, which
    /// shows that placeholders need not be zero.
    /// </summary>
    public static readonly int[] CameraSkipBytes = { 39, 51, 52, 53, 54 };

    public static readonly byte[] FrameAdvantageSearchBytes = {
      // header 25
      0xCC, 0xCC, 0xCC, 0x48, 0x8B, 0xC4, 0x48, 0x89,
      0x70, 0x10, 0x48, 0x89, 0x78, 0x18, 0x55, 0x41,
      0x54, 0x41, 0x55, 0x41, 0x56, 0x41, 0x57, 0x48,

      0x8B, 0xEC, 0x48, 0x81, 0xEC, 0x80, 0x00, 0x00,
      0x00, 0x0F, 0x29, 0x70, 0xC8,
      0xF3, 0x0F, 0x10, 0x35, 0x06, 0xE9, 0x32, 0x02,
      0x33, 0xF6, 0x41, 0x83, 0xCF, 0xFF, 0x48, 0x89,
      0x58, 0x08, 0x4C, 0x8D, 0x71, 0x68, 0x48, 0x8D,
      0xB9
    };

    /// <summary>
    /// Skips every index from 29 to 44 and scattered ones up to 58, which stays inside the 62-byte
    /// pattern.
    /// </summary>
    public static readonly int[] FrameAdvantageSkipBytes = { 10, 13, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 47, 48, 49, 50, 54, 58 };

    public static readonly byte[] SpeedControlSearchBytes =
    {
      // header
      0xCC, 0xCC, 0xCC, 0x4C, 0x63, 0xCA, 0x4C, 0x8B,
      0xD1, 0x45, 0x85, 0xC0, 0x0F, 0x84, 0x9C, 0x00,
      0x00, 0x00, 0x48, 0x63, 0x49, 0x08, 0xF3, 0x41,
      0x0F, 0x10, 0x12, 0xF3, 0x0F, 0x10, 0x1D, 0x90,
      0x64, 0x33, 0x02, 0x49, 0x63, 0x52, 0x04, 0x0F,
      0xB7, 0xC1, 0x66, 0x0F, 0x6E, 0xC8, 0x8B, 0xC1,
      0xC1, 0xF8, 0x10, 0x66, 0x0F, 0x6E, 0xC0, 0x0F,
      0x5B, 0xC9, 0xF3, 0x0F, 0x59, 0xCB, 0x0F, 0x5B,
      0xC0
    };

    /// <summary>
    /// The highest skipped index, 50, falls within the 65-byte pattern.
    /// </summary>
    public static readonly int[] SpeedControlSkipBytes = { 12, 13, 14, 15, 16, 17, 21, 27, 28, 29, 30, 31, 32, 33, 34, 38, 50 };

    public static readonly byte[] PlayerPositionSearchBytes = 
    {
      0xCC, 0xCC, 0x40, 0x57, 0x48, 0x83, 0xEC, 0x50,
      0x83, 0xB9, 0xAC, 0x06, 0x00, 0x00, 0x00, 0x48,
      0x8B, 0xF9, 0x0F, 0x84, 0x9E, 0x01, 0x00, 0x00,
      0x48, 0x89, 0x5C, 0x24, 0x60, 0x48, 0x89, 0x74,
      0x24, 0x68, 0x48, 0x8D, 0x35, 0xE1, 0xC3, 0xF9,
      0x02, 0x0F, 0x29, 0x74, 0x24, 0x40, 0x48, 0x8D,
      0x54, 0x24, 0x30, 0x45, 0x33, 0xC9, 0x4C, 0x8B,
      0xC6
    };

    /// <summary>
    /// The highest skipped index, 50, falls within the 57-byte pattern.
    /// </summary>
    public static readonly int[] PlayerPositionSkipBytes = { 7, 10, 11, 12, 13, 18, 19, 20, 21, 22, 23, 28, 33, 34, 35, 36, 37, 38, 39, 40, 45, 50 };
  }
}
