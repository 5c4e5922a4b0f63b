/*
 * Flashes the application's taskbar button, or stops the flashing, through the Win32 FlashWindowEx
 * call, using the window handle held by the product firmware view model.
 */
using System;
using System.Runtime.InteropServices;
using SoMove.FirmwareUpdateApplication.ViewModel;

namespace SoMove.FirmwareUpdateApplication.Handlers
{
    public class FlashWindowHandler
    {
        private ProductFirmwareViewModel _productFirmwareViewModel;
        /// <summary>
        /// These values match the Win32 FLASHW_* flags; only STOP and TRAY are used.
        /// </summary>
        private const int FLASHW_STOP = 0;
        private const int FLASHW_CAPTION = 1;
        private const int FLASHW_TRAY = 2;
        private const int FLASHW_ALL = 3;
        private const int FLASHW_TIMER = 4;
        private const int FLASHW_TIMERNOFG = 12; 

        [DllImport("user32.dll")]
        private static extern int FlashWindowEx(ref FLASHWINFO pwfi);

        public FlashWindowHandler(ProductFirmwareViewModel productFirmwareViewModel)
        {
            _productFirmwareViewModel = productFirmwareViewModel;
        }

        public void Flash(bool stop)
        {
            try
            {
                FLASHWINFO fInfo = new FLASHWINFO();

                // FlashWindowEx requires cbSize to equal the marshalled size of the structure.
                fInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(typeof(FLASHWINFO)));
                fInfo.hwnd = _productFirmwareViewModel.WinodowHandle;
                
                if (!stop)
                {
                    fInfo.dwFlags = FLASHW_TRAY;
                }
                else
                {
                    fInfo.dwFlags = FLASHW_STOP;
                }

                // With the maximum count the button keeps flashing until Flash(true) sends
                // FLASHW_STOP. dwTimeout stays 0, which selects the default cursor blink rate.
                fInfo.uCount = UInt32.MaxValue;

                FlashWindowEx(ref fInfo);
            }
            catch (Exception)
            {
                // do not do anything
            }
        }

        /// <summary>
        /// Field order and types mirror the native FLASHWINFO layout, which sequential struct
        /// marshalling relies on.
        /// </summary>
        public struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public Int32 dwFlags;
            public uint uCount;
            public Int32 dwTimeout;
        }
    }
}
