using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FileManager.FileManagerRemote.RemoteServer;
using FileManager.ProvidedObjects;
using FileManagerProtocol;
using FileManagerProtocol.UserControl;

namespace Examples
{
    /// <summary>
    /// 010 and 012: decode an FMP frame, run the local file manager, show the FMP frame log.
    /// </summary>
    internal static class FileManagerExamples
    {
        /// <summary>fmp-decode &lt;hex&gt;: prints the frame's header and data.</summary>
        public static int Decode(string[] args)
        {
            string hex = string.Concat(args).Replace(" ", string.Empty).Replace("-", string.Empty);
            if (hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
            {
                Console.Error.WriteLine("usage: fmp-decode <hex bytes>");
                return 2;
            }
            byte[] frame = Program.Hex(hex);
            FMP_Message message = ProtocolSerializer.DecodeMessageFromNativeFormat(frame);
            FMP_Header h = message.fmp_header;
            Console.WriteLine("client id {0:X4}, seq {1:X2}, ack {2:X2}", h.u16ClientId, h.u08SeqId, h.u08AckId);
            Console.WriteLine("{0}, code {1}, sub-code {2}", h.isError ? "error response" : h.isResponse ? "response" : "request", h.u08Code, h.u08SubCode);
            Console.WriteLine(h.isResponse || message.tu08MessageData == null ? "error word {0:X4}" : "EID {1:X4}", h.u16Error, h.EID);
            Console.WriteLine("data ({0} bytes): {1}", message.u16MessageDataSize, message.tu08MessageData == null ? "-" : BitConverter.ToString(message.tu08MessageData));
            return message.tu08MessageData == null ? 1 : 0;
        }

        /// <summary>
        /// files &lt;op&gt; &lt;args&gt;: one local-provider operation. Ops: write &lt;path&gt; &lt;text&gt;,
        /// read &lt;path&gt;, list &lt;dir&gt;, mkdir &lt;dir&gt;, rmdir &lt;dir&gt;, rename &lt;old&gt; &lt;new&gt;,
        /// remove &lt;path&gt;, copy &lt;src&gt; &lt;dest&gt;.
        /// </summary>
        public static int Files(string[] args)
        {
            IFileManager files = FileManager.Manager.FileManager.GetLocalProvider();
            string op = args.Length > 0 ? args[0] : string.Empty;
            string a = args.Length > 1 ? args[1] : null, b = args.Length > 2 ? args[2] : null;
            ushort result;
            switch (op)
            {
                case "write" when b != null:
                    Handle h = files.FileOpen(a, "w");
                    if (h == null)
                    {
                        Console.WriteLine("open failed");
                        return 1;
                    }
                    byte[] text = Encoding.UTF8.GetBytes(b);
                    Console.WriteLine("written items: " + files.FileWrite(text, 1, (ushort)text.Length, h));
                    result = files.FileClose(h);
                    break;
                case "read" when a != null:
                    int read = files.FileRead(out byte[] data, a);
                    Console.WriteLine("read {0} bytes{1}", read, data == null ? " (open failed)" : ": " + Encoding.UTF8.GetString(data));
                    return data == null ? 1 : 0;
                case "list" when a != null:
                    Handle d = files.OpenDir(a);
                    if (d == null)
                    {
                        Console.WriteLine("open failed");
                        return 1;
                    }
                    var entry = new FS_Find_Data();
                    while (files.ReadDir(d, ref entry) == 0)
                        Console.WriteLine("{0,-30} {1,10} bytes  attributes {2:X}", entry.strName, entry.info.Size, entry.info.Attrib);
                    result = files.CloseDir(d);
                    break;
                case "mkdir" when a != null: result = files.MakeDir(a); break;
                case "rmdir" when a != null: result = files.RemoveDir(a); break;
                case "remove" when a != null: result = files.Remove(a); break;
                case "rename" when b != null: result = files.Rename(a, b); break;
                case "copy" when b != null: result = files.FileCopy(a, b); break;
                default:
                    Console.Error.WriteLine("usage: files write <path> <text> | read <path> | list <dir> | mkdir <dir> | rmdir <dir> | remove <path> | rename <old> <new> | copy <src> <dest>");
                    return 2;
            }
            Console.WriteLine("result: " + result.ToString("X4"));
            return result == 0 ? 0 : 1;
        }

        /// <summary>
        /// The PC's FMP client, sending each frame straight to the PC's FMP server.
        /// </summary>
        private class Loopback : FMPClient
        {
            protected override void EncapsulateAndSend(ref byte[] frame_FMP)
            {
                frame_FMP = FileManager.Manager.FileManager.GetRemoteProvider().ProcessRequest(frame_FMP);
            }
        }

        /// <summary>
        /// fmp-monitor [seconds]: shows the frame log while a file is written to and read back from
        /// a logical drive "Keypad1:\" served by the PC's own FMP server over a temporary folder. The
        /// form closes after the given seconds (0 or none: when closed by hand); the rows are then
        /// printed.
        /// </summary>
        public static int Monitor(string[] args)
        {
            int seconds = args.Length > 0 ? int.Parse(args[0]) : 0;
            string dir = Path.Combine(Path.GetTempPath(), "fmp-monitor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var form = new Form { Text = "FMP frames", Width = 640, Height = 360 };
            var monitor = new FMPMonitoring { Dock = DockStyle.Fill };
            form.Controls.Add(monitor);
            form.Shown += (s, e) =>
            {
                IFileManager files = FileManager.Manager.FileManager.GetLocalProvider();
                FileManager.Manager.FileManager.RegisterNewFSInLocal(new FileRemServer(new Loopback()), "Keypad1:\\", dir + Path.DirectorySeparatorChar);
                byte[] data = Encoding.ASCII.GetBytes("frames of the file manager protocol");
                Handle h = files.FileOpen("Keypad1:\\demo.txt", "w");
                files.FileWrite(data, 1, (ushort)data.Length, h);
                files.FileClose(h);
                files.FileRead(out byte[] back, "Keypad1:\\demo.txt");
                Console.WriteLine("read back through Keypad1: " + Encoding.ASCII.GetString(back));
                ProtocolSerializer.DecodeMessageFromNativeFormat(new byte[5]);
            };
            if (seconds > 0)
            {
                var timer = new Timer { Interval = seconds * 1000 };
                timer.Tick += (s, e) => form.Close();
                timer.Start();
            }
            form.FormClosing += (s, e) =>
            {
                var log = monitor.Controls[0].Controls.OfType<ListView>().Single();
                foreach (ListViewItem item in log.Items)
                    Console.WriteLine(string.Join(" | ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(i => i.Text)));
            };
            Application.Run(form);
            FMPMonitoring.fmp_Monitoring = null;
            FileManager.Manager.FileManager.UnRegisterAllLocalFS();
            Directory.Delete(dir, true);
            return 0;
        }
    }
}
