using System;
using System.Collections.Generic;
using System.Linq;
using ExcelConfiguratorReader;
using IPS2Decoder.Decoders;

namespace Examples
{
    /// <summary>
    /// The PS2 import front end's part for the decoder plug-ins (004, 006, 009, 013, 015) and the
    /// Excel configurator's part for the spreadsheet reader (005).
    /// </summary>
    internal static class DecoderExamples
    {
        /// <summary>
        /// decode &lt;file&gt; [&lt;part&gt;] [&lt;product&gt;=&lt;code&gt;,&lt;code&gt;...]: the first decoder that
        /// accepts the file decodes it, those with strict checks first; 009 comes last, since it accepts
        /// any existing file. A named part (the device family the user picked) asks that decoder alone.
        /// </summary>
        public static int Decode(string[] args)
        {
            string[] parts = { "004", "013", "015", "006", "009" };
            bool named = args.Length > 1 && !args[1].Contains("=");
            if (args.Length < 1 || named && Array.IndexOf(parts, args[1]) < 0)
            {
                Console.Error.WriteLine("usage: decode <file> [004|006|009|013|015] [<product>=<code>,<code>...]");
                return 2;
            }
            var atv = new ATVProcessDecoder.ATVProcessDecoder();
            atv.SupportedProductCards = args.Skip(named ? 2 : 1).Select(a => a.Split('='))
                .ToDictionary(p => p[0], p => p[1].Split(',').ToList());
            var decoders = new List<IPS2FileDecoder>
            {
                atv,
                new TeSysTPS2Decoder.TeSysTPS2FileDecoder(),
                new TeSysTeraFileDecoder.TeSysTeraFileDecoder(),
                new TeSysUPS2Decoder.TeSysUPS2FileDecoder(),
                new ATV212PCSoftConfRecovery.ATV212PCSoftRecovery(),
            }.Where((d, i) => !named || parts[i] == args[1]);
            foreach (IPS2FileDecoder decoder in decoders)
            {
                if (decoder.CanDecodePS2File(args[0], out string deviceType))
                {
                    string text = decoder.DecodePS2File(args[0]);
                    Console.WriteLine("decoder: " + decoder.GetType().FullName);
                    Console.WriteLine("device type: " + deviceType);
                    Console.WriteLine(string.IsNullOrEmpty(text) ? "error: " + decoder.GetLastError() : text);
                    return 0;
                }
            }
            Console.WriteLine("no decoder accepts " + args[0]);
            return 1;
        }

        /// <summary>
        /// excel &lt;file&gt;: opens the workbook and prints its sheet count and active sheet.
        /// </summary>
        public static int Excel(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: excel <file>");
                return 2;
            }
            var reader = new SpreadsheetReader(args[0]);
            if (reader.OpenWorkbook() == null)
            {
                Console.WriteLine("no workbook at " + args[0]);
                return 1;
            }
            Console.WriteLine("sheets: " + reader.SheetCount);
            Console.WriteLine("active sheet: " + reader.ActiveWorkSheet.Name);
            return 0;
        }
    }
}
