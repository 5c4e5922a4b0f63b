// Stand-in for the maker's decoder contract library, which the PS2 import front end uses to load
// the file decoders (004, 006, 009, 013, 015). It holds the two interfaces only, no logic.
using System.Collections.Generic;

namespace IPS2Decoder.Decoders
{
    public interface IPS2FileDecoder
    {
        bool CanDecodePS2File(string filePath, out string deviceType);

        string DecodePS2File(string filePath);

        string GetLastError();
    }

    public interface IPS2FileDecoderExtension
    {
        Dictionary<string, List<string>> SupportedProductCards { get; set; }
    }
}
