/*
 * Holds a single byte array of encoded UTF-8 text and hands out 63 strings from it by index. The
 * static constructor decodes the whole array in place once, before any accessor runs. Each
 * accessor names a fixed offset and length into that array, decodes the slice on first call, and
 * stores the result in a cache slot of the same index so that later calls return the stored
 * string. The slices are back to back with no gaps, and together they run from byte 0 to byte
 * 1191.
 */
using System.Runtime.InteropServices;

namespace Localization
{
    /// <summary>
    /// The class has only static members. Other code never creates it and only calls the accessors.
    /// UpdaterService and AppRowModel read from it their registry paths and value names, process
    /// and display names, URLs, dialog texts and data-binding property names.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class StringTable
    {
        /// <summary>
        /// The array is decoded in place. Between the static constructor and Decode it holds the
        /// plain UTF-8 bytes, so anything that writes to it changes every string not yet cached.
        /// </summary>
        internal static byte[] EncodedStringData = [237, 199, 199, 203, 207, 195, 240, 232, 219, 198, 236, 206, 193, 206, 199, 240, 202, 223, 217, 205, 219, 205, 227, 233, 215, 222, 192, 248, 216, 196, 192, 212, 228, 232, 237, 204, 247, 234, 192, 226, 229, 234, 227, 212, 246, 227, 229, 241, 255, 233, 184, 182, 237, 246, 240, 248, 252, 231, 189, 226, 255, 251, 241, 251, 158, 196, 137, 153, 158, 194, 141, 157, 146, 166, 153, 132, 170, 136, 131, 140, 153, 168, 157, 139, 136, 154, 142, 180, 156, 128, 153, 150, 158, 131, 184, 148, 168, 190, 166, 168, 172, 163, 169, 237, 182, 172, 224, 167, 163, 179, 167, 173, 250, 183, 185, 173, 187, 172, 168, 253, 164, 182, 162, 162, 191, 184, 186, 179, 75, 66, 68, 76, 74, 15, 88, 66, 2, 69, 73, 79, 66, 7, 77, 75, 73, 79, 89, 85, 82, 90, 88, 29, 68, 86, 66, 66, 95, 88, 90, 83, 107, 98, 100, 108, 106, 47, 120, 98, 34, 115, 97, 115, 117, 98, 36, 105, 123, 111, 125, 106, 106, 63, 106, 120, 96, 96, 121, 126, 120, 94, 90, 70, 62, 42, 36, 37, 43, 43, 81, 22, 82, 30, 44, 32, 50, 34, 55, 49, 71, 0, 72, 4, 43, 47, 56, 60, 38, 54, 47, 48, 32, 54, 61, 57, 11, 9, 4, 12, 115, 52, 124, 48, 37, 38, 46, 36, 52, 38, 40, 101, 60, 58, 49, 53, 43, 45, 57, 24, 0, 1, 31, 3, 107, 26, 53, 60, 196, 252, 193, 199, 202, 192, 219, 131, 218, 194, 205, 205, 227, 222, 193, 233, 213, 220, 209, 218, 158, 236, 217, 207, 196, 214, 194, 158, 243, 206, 209, 249, 229, 236, 225, 234, 219, 255, 232, 236, 246, 230, 242, 186, 229, 232, 233, 245, 245, 245, 253, 247, 234, 176, 241, 252, 251, 253, 231, 248, 248, 243, 251, 226, 196, 147, 137, 132, 130, 170, 130, 140, 128, 143, 133, 133, 163, 158, 129, 169, 149, 156, 145, 154, 159, 143, 140, 174, 189, 181, 164, 166, 183, 165, 177, 169, 135, 162, 171, 187, 161, 188, 163, 171, 182, 159, 151, 168, 168, 163, 171, 178, 169, 135, 155, 172, 172, 173, 185, 179, 166, 133, 181, 163, 165, 190, 187, 187, 118, 126, 70, 64, 64, 92, 88, 76, 78, 79, 100, 72, 85, 87, 72, 68, 67, 117, 89, 84, 91, 123, 85, 78, 66, 95, 81, 72, 96, 82, 70, 70, 99, 100, 102, 93, 102, 106, 44, 108, 114, 115, 108, 104, 101, 102, 112, 108, 117, 117, 56, 59, 101, 47, 97, 63, 50, 122, 99, 49, 101, 99, 125, 121, 6, 75, 7, 25, 11, 1, 66, 103, 104, 51, 12, 4, 7, 20, 1, 69, 25, 23, 23, 10, 27, 95, 8, 21, 23, 83, 17, 1, 6, 27, 29, 22, 43, 63, 33, 38, 32, 111, 45, 35, 38, 99, 35, 45, 47, 36, 47, 101, 53, 53, 120, 123, 12, 58, 63, 53, 55, 48, 59, 115, 120, 93, 94, 20, 138, 200, 196, 192, 205, 196, 140, 194, 204, 131, 130, 226, 199, 201, 199, 192, 214, 153, 152, 218, 223, 209, 223, 216, 222, 192, 144, 197, 222, 210, 148, 192, 250, 239, 233, 253, 235, 175, 252, 255, 237, 224, 229, 242, 245, 169, 197, 245, 234, 247, 241, 250, 255, 235, 245, 242, 252, 179, 249, 226, 182, 228, 224, 252, 134, 135, 200, 155, 155, 129, 130, 132, 140, 132, 165, 147, 148, 136, 150, 197, 141, 147, 145, 149, 155, 223, 142, 136, 156, 157, 153, 159, 145, 215, 128, 157, 175, 235, 161, 167, 189, 187, 173, 161, 174, 166, 178, 136, 168, 180, 176, 164, 182, 183, 189, 171, 243, 154, 174, 175, 189, 161, 253, 146, 190, 178, 183, 190, 67, 69, 79, 203, 174, 137, 101, 67, 81, 87, 65, 77, 74, 66, 64, 115, 95, 73, 75, 80, 81, 81, 112, 92, 70, 86, 67, 69, 96, 82, 70, 70, 99, 100, 102, 90, 122, 110, 120, 120, 113, 64, 97, 111, 83, 119, 96, 100, 110, 126, 81, 106, 92, 106, 111, 100, 95, 118, 100, 112, 114, 118, 96, 116, 72, 73, 74, 53, 76, 12, 4, 8, 1, 8, 9, 15, 1, 133, 228, 195, 20, 20, 12, 89, 23, 17, 15, 9, 19, 31, 28, 20, 18, 20, 27, 0, 38, 47, 104, 39, 33, 59, 108, 43, 39, 55, 35, 41, 102, 50, 52, 33, 59, 47, 61, 121, 55, 49, 58, 50, 33, 58, 62, 37, 51, 37, 58, 52, 198, 139, 205, 219, 220, 192, 222, 151, 130, 202, 206, 215, 199, 203, 205, 193, 154, 205, 221, 203, 205, 214, 211, 211, 199, 195, 212, 208, 194, 210, 148, 212, 252, 234, 225, 229, 239, 237, 224, 232, 247, 243, 160, 245, 233, 167, 224, 228, 238, 254, 253, 235, 236, 240, 238, 167, 178, 230, 224, 245, 247, 227, 241, 181, 132, 132, 156, 201, 136, 128, 153, 131, 134, 182, 144, 133, 135, 147, 129, 144, 138, 159, 153, 141, 155, 223, 139, 156, 129, 211, 147, 144, 152, 148, 145, 153, 166, 174, 172, 233, 189, 166, 162, 174, 167, 227, 180, 169, 163, 231, 165, 181, 170, 183, 177, 186, 191, 171, 181, 178, 188, 243, 185, 162, 246, 164, 160, 188, 70, 71, 8, 91, 91, 65, 66, 68, 76, 68, 99, 64, 72, 68, 65, 73, 86, 94, 92, 117, 81, 94, 88, 84, 92, 84, 16, 120, 88, 68, 64, 84, 102, 103, 109, 123, 236, 143, 170, 105, 109, 116, 110, 109, 105, 102, 96, 37, 124, 122, 113, 117, 123, 123, 85, 115, 97, 103, 113, 125, 122, 126, 122, 114, 136, 235, 206, 28, 30, 11, 13, 25, 7, 67, 6, 0, 15, 11, 1, 1, 15, 11, 28, 24, 10, 26, 92, 14, 7, 16, 19, 20, 5, 4, 18, 0, 38, 14, 49, 44, 2, 32, 43, 36, 33, 22, 48, 37, 39, 51, 33, 55, 5, 21, 29, 43, 44, 48, 46, 125, 37, 59, 57, 61, 51, 119, 48, 58, 221, 197, 196, 198, 207, 203, 197, 195, 197, 131, 212, 201, 195, 135, 205, 203, 201, 207, 217, 213, 210, 218, 206, 249, 221, 196, 222, 221, 217, 214, 208, 152, 207, 249, 250, 230, 252, 231, 248, 249, 242, 240, 186, 174, 169, 240, 243, 242, 180, 254, 225, 252, 242, 240, 251, 244, 241, 224, 255, 253, 227, 227, 253, 250, 132, 152, 198, 138, 129, 130, 195, 137, 141, 148, 142, 141, 137, 134, 128, 202, 159, 130, 157, 149, 145, 152, 149, 158, 129, 150, 130, 135, 147, 133, 218, 159, 185, 164, 166, 161, 186, 187, 188, 190, 248, 236, 239, 182, 177, 176, 234, 160, 163, 190, 180, 182, 185, 182, 191, 174, 189, 191, 165, 165, 191, 184, 186, 166, 4, 72, 71, 68, 1, 75, 67, 90, 76, 79, 79, 64, 66, 10, 77, 75, 73, 82, 95, 81, 74, 83, 93, 95, 29, 90, 94, 66, 95, 80, 92, 65, 102, 106, 106, 39, 100, 124, 99, 99];

        /// <summary>
        /// There is one slot per accessor, for indexes 0 to 62. A slot stays null until its
        /// accessor first runs, and that null is what makes the accessor call Decode.
        /// </summary>
        internal static string[] StringCache = new string[63];

        /// <summary>
        /// The key for each byte is its own index XOR 170, so every position has its own mask. The
        /// cast to byte keeps only the low 8 bits of i, so index 256 gets the same mask as index 0,
        /// and index 300 the same as index 44. XOR undoes itself, so running this loop a second
        /// time would restore the encoded bytes. The runtime runs a static constructor only once,
        /// before any member is first used.
        /// </summary>
        static StringTable() { for (int i = 0; i < EncodedStringData.Length; i++) EncodedStringData[i] = (byte)(EncodedStringData[i] ^ i ^ 170); }

        /// <summary>
        /// Accessors call this only when their cache slot is null. The index picks the slot, and
        /// offset and length pick the bytes to decode.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            // The slice must fit inside the array. Otherwise GetString throws
            // ArgumentOutOfRangeException, and nothing is cached for that index.
            string value = System.Text.Encoding.UTF8.GetString(EncodedStringData, offset, length);
            // GetString never returns null, so once this line runs the ?? in the accessor always
            // takes the cached value. If two threads miss at once, each decodes and stores an
            // equal string.
            StringCache[index] = value;
            return value;
        }

        /// <summary>
        /// This shows the pattern every accessor follows: bytes 0 to 34 (35 bytes) are decoded for
        /// slot 0. The next entry starts at 0 + 35 = 35.
        /// </summary>
        public static string TextEntry0() => StringCache[0] ?? Decode(0, 0, 35);

        /// <summary>
        /// The offset here is the previous offset plus the previous length, 0 + 35 = 35. This
        /// 15-byte slice ends at 49, so entry 2 starts at 50.
        /// </summary>
        public static string TextEntry1() => StringCache[1] ?? Decode(1, 35, 15);

        /// <summary>
        /// A one-byte slice decodes to exactly one character.
        /// </summary>
        public static string TextEntry2() => StringCache[2] ?? Decode(2, 50, 1);

        public static string TextEntry3() => StringCache[3] ?? Decode(3, 51, 7);

        public static string TextEntry4() => StringCache[4] ?? Decode(4, 58, 7);

        public static string TextEntry5() => StringCache[5] ?? Decode(5, 65, 4);

        public static string TextEntry6() => StringCache[6] ?? Decode(6, 69, 4);

        /// <summary>
        /// UpdaterService uses this as the process name it looks for when checking whether TalnoLia
        /// is running.
        /// </summary>
        public static string TalnoLiaProcessName() => StringCache[7] ?? Decode(7, 73, 14);

        /// <summary>
        /// UpdaterService uses this one string two ways: as the InsightLab process name, and as the
        /// DisplayName it matches in the registry.
        /// </summary>
        public static string InsightLabName() => StringCache[8] ?? Decode(8, 87, 10);

        public static string TextEntry9() => StringCache[9] ?? Decode(9, 97, 30);

        public static string TextEntry10() => StringCache[10] ?? Decode(10, 127, 32);

        public static string TextEntry11() => StringCache[11] ?? Decode(11, 159, 30);

        public static string TextEntry12() => StringCache[12] ?? Decode(12, 189, 13);

        public static string TextEntry13() => StringCache[13] ?? Decode(13, 202, 10);

        public static string TextEntry14() => StringCache[14] ?? Decode(14, 212, 20);

        public static string TextEntry15() => StringCache[15] ?? Decode(15, 232, 15);

        public static string TextEntry16() => StringCache[16] ?? Decode(16, 247, 6);

        public static string TextEntry17() => StringCache[17] ?? Decode(17, 253, 15);

        public static string TextEntry18() => StringCache[18] ?? Decode(18, 268, 15);

        public static string TextEntry19() => StringCache[19] ?? Decode(19, 283, 42);

        public static string TextEntry20() => StringCache[20] ?? Decode(20, 325, 7);

        /// <summary>
        /// This is the DisplayName that GetInstalledVersion matches, ignoring case, against the
        /// registry's uninstall entries for TalnoLia.
        /// </summary>
        public static string TalnoLiaName() => StringCache[21] ?? Decode(21, 332, 8);

        /// <summary>
        /// This is passed as the paramName of the ArgumentOutOfRangeException thrown for a
        /// TargetApp value outside the enum.
        /// </summary>
        public static string UnknownAppArgumentName() => StringCache[22] ?? Decode(22, 340, 3);

        /// <summary>
        /// This is the subkey path opened under HKEY_LOCAL_MACHINE in both the 64-bit and 32-bit
        /// registry views.
        /// </summary>
        public static string UninstallKeyPath() => StringCache[23] ?? Decode(23, 343, 51);

        /// <summary>
        /// This is the name of the value read from each uninstall subkey and compared with the
        /// wanted display name.
        /// </summary>
        public static string DisplayNameValueName() => StringCache[24] ?? Decode(24, 394, 11);

        /// <summary>
        /// This names the value read from a matching subkey. GetUninstallDisplayVersion returns its
        /// text, and GetInstalledVersion passes that text to Version.TryParse.
        /// </summary>
        public static string InstallLocationValueName() => StringCache[25] ?? Decode(25, 405, 14);

        /// <summary>
        /// This is used as a string.Format pattern with the TargetApp value as its only argument.
        /// Any placeholder above {0} would throw FormatException.
        /// </summary>
        public static string AppRunningMessageFormat() => StringCache[26] ?? Decode(26, 419, 38);

        /// <summary>
        /// This is appended unformatted after the formatted text, so braces in it need no escaping.
        /// </summary>
        public static string AppRunningMessageSuffix() => StringCache[27] ?? Decode(27, 457, 101);

        public static string AppRunningCaption() => StringCache[28] ?? Decode(28, 558, 28);

        public static string InstallerFailedMessage() => StringCache[29] ?? Decode(29, 586, 33);

        public static string InstallerFailedCaption() => StringCache[30] ?? Decode(30, 619, 15);

        /// <summary>
        /// A single-character value that AppRowModel puts in both version columns until real
        /// versions are known.
        /// </summary>
        public static string UnknownVersionText() => StringCache[31] ?? Decode(31, 634, 1);

        /// <summary>
        /// This is the Status text a new AppRowModel starts with.
        /// </summary>
        public static string IdleStatusText() => StringCache[32] ?? Decode(32, 635, 11);

        /// <summary>
        /// OnPropertyChanged raises its event with this text. A WPF binding refreshes only when the
        /// name matches its path, so the decoded text must equal the property name.
        /// </summary>
        public static string InstalledVersionPropertyName() => StringCache[33] ?? Decode(33, 646, 16);

        public static string LatestVersionPropertyName() => StringCache[34] ?? Decode(34, 662, 13);

        public static string StatusPropertyName() => StringCache[35] ?? Decode(35, 675, 6);

        public static string CanUpdatePropertyName() => StringCache[36] ?? Decode(36, 681, 9);

        public static string IsBusyPropertyName() => StringCache[37] ?? Decode(37, 690, 6);

        public static string MetadataPropertyName() => StringCache[38] ?? Decode(38, 696, 8);

        public static string TextEntry39() => StringCache[39] ?? Decode(39, 704, 2);

        public static string TextEntry40() => StringCache[40] ?? Decode(40, 706, 1);

        public static string TextEntry41() => StringCache[41] ?? Decode(41, 707, 2);

        public static string TextEntry42() => StringCache[42] ?? Decode(42, 709, 11);

        public static string TextEntry43() => StringCache[43] ?? Decode(43, 720, 13);

        public static string TextEntry44() => StringCache[44] ?? Decode(44, 733, 28);

        public static string TextEntry45() => StringCache[45] ?? Decode(45, 761, 31);

        public static string TextEntry46() => StringCache[46] ?? Decode(46, 792, 16);

        public static string TextEntry47() => StringCache[47] ?? Decode(47, 808, 10);

        public static string TextEntry48() => StringCache[48] ?? Decode(48, 818, 23);

        public static string TextEntry49() => StringCache[49] ?? Decode(49, 841, 6);

        public static string TextEntry50() => StringCache[50] ?? Decode(50, 847, 59);

        public static string TextEntry51() => StringCache[51] ?? Decode(51, 906, 9);

        public static string TextEntry52() => StringCache[52] ?? Decode(52, 915, 20);

        public static string TextEntry53() => StringCache[53] ?? Decode(53, 935, 15);

        public static string TextEntry54() => StringCache[54] ?? Decode(54, 950, 13);

        public static string TextEntry55() => StringCache[55] ?? Decode(55, 963, 13);

        public static string TextEntry56() => StringCache[56] ?? Decode(56, 976, 17);

        /// <summary>
        /// This is placed in front of a new GUID to name the temporary installer file.
        /// </summary>
        public static string InstallerFilePrefix() => StringCache[57] ?? Decode(57, 993, 16);

        /// <summary>
        /// This is passed to Guid.ToString. It must be one of the format letters Guid accepts, or
        /// the download fails with FormatException and shows the error dialog.
        /// </summary>
        public static string GuidFormat() => StringCache[58] ?? Decode(58, 1009, 1);

        public static string DownloadFailedMessage() => StringCache[59] ?? Decode(59, 1010, 37);

        public static string DownloadFailedCaption() => StringCache[60] ?? Decode(60, 1047, 14);

        /// <summary>
        /// HttpClient here has no BaseAddress, so this must decode to an absolute URL.
        /// </summary>
        public static string TalnoLiaMetadataUrlKey() => StringCache[61] ?? Decode(61, 1061, 62);

        /// <summary>
        /// This is the metadata URL for InsightLab. It is the last slice: 1123 + 69 ends the data
        /// at index 1191.
        /// </summary>
        public static string InsightLabMetadataUrlKey() => StringCache[62] ?? Decode(62, 1123, 69);
    }
}
