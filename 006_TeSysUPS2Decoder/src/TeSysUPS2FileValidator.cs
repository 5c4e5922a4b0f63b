/*
 * Decides whether a file can be decoded. It reads the whole file, picks a register manager from
 * the version number in the first four bytes, and, if that manager accepts the length, loads the
 * registers and derives the topology. The manager goes back through the ref parameter before the
 * length check, so the caller receives it even when false is returned. Any exception ends in
 * false.
 */
namespace TeSysUPS2Decoder
{
    using System;
    using System.IO;

    internal static class TeSysUPS2FileValidator
    {
        public static bool IsValidTeSysUPS2File(string filePath, ref TeSysUPS2RegisterManager teSysUPS2RegisterManager)
        {
            var isValidFile = false;        // false if file is not in valid format

            try
            {
                using (var binaryReader = new BinaryReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    var binaryFileLength = binaryReader.BaseStream.Length;

                    var binaryFileContent = binaryReader.ReadBytes((int)binaryFileLength);

                    // Read in machine byte order; on little-endian hosts, bytes FA 00 00 00 give
                    // 250. A file shorter than four bytes throws here, and the catch-all returns
                    // false.
                    var powerSuitePS2FileVersion = BitConverter.ToUInt32(binaryFileContent, 0);

                    if (powerSuitePS2FileVersion == (int)TeSysUPS2Version.V250)
                    {
                        teSysUPS2RegisterManager =
                              TeSysUPS2RegisterManagerFactory.GetTeSysUPS2RegisterManager(TeSysUPS2Version.V250);
                    }
                    else if (powerSuitePS2FileVersion == (int)TeSysUPS2Version.V210) 
                    {
                        teSysUPS2RegisterManager =
                              TeSysUPS2RegisterManagerFactory.GetTeSysUPS2RegisterManager(TeSysUPS2Version.V210);
                    }
                    else
                    {
                        // Every other header value, 150 included, uses the V0 layout.
                        teSysUPS2RegisterManager =
                              TeSysUPS2RegisterManagerFactory.GetTeSysUPS2RegisterManager(TeSysUPS2Version.V0);
                    }


                    if (teSysUPS2RegisterManager != null && teSysUPS2RegisterManager.IsValidFile(binaryFileContent))
                    {
                        teSysUPS2RegisterManager.ReadRegisterlist(binaryFileContent);
                        // Must follow ReadRegisterlist, because the topology is computed from the
                        // register list.
                        teSysUPS2RegisterManager.ReadTopology();
                        isValidFile = true;
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // Ignore file not in proper format
            }
            catch
            {
                // Ignore exception
            }

            return isValidFile;
        }    
    }
}
