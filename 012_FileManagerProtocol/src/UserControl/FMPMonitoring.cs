/*
 * Lists every frame that passes through ProtocolSerializer in three columns: direction, function
 * or error name, and hex bytes. The list can be saved as a semicolon-separated file. The
 * serializer calls the static DisplayData, which reaches the control through the static
 * fmp_Monitoring field that the constructor sets. Output therefore goes to the most recently
 * constructed instance and is dropped until one exists. Each row is built on the calling thread
 * and added on the list's thread through BeginInvoke.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FileManagerProtocol;

namespace FileManagerProtocol.UserControl
{
	public class FMPMonitoring : System.Windows.Forms.UserControl
	{
        /// <summary>
		/// Monitoring instance used to display the frames
		/// </summary>
        public static FMPMonitoring fmp_Monitoring;		
		private GroupBox groupBox1;
		private Button clearButton;
		private Button saveButton;
		private ListView frameLogging;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;

		//This routine is used to displayed received and send data in the monitoring area
		public static void DisplayData (MessageType type, string msg, UInt32 code, UInt16 errorCode)
		{

            if (FMPMonitoring.fmp_Monitoring != null)
            {
                // Only Incoming shows as Rx; Outgoing and every other type show as Tx.
                ListViewItem item = new ListViewItem(type == 0 ? "Rx" : "Tx");
                // Keeps the six function-code bits, as FMPHeader does, so a raw code byte 0xC4
                // still selects codes[4], READ.
                code &= 63;
                if (errorCode == 0)
                {
                    item.SubItems.Add(codes[code]);
                    item.ForeColor = MessageColor[(int) type];
                }
                else
                {
                    // Codes missing from the table print in decimal; for example FRAME_IN_TO,
                    // 0x9010, appears as 36880.
                    if (errorMessages.ContainsKey(errorCode))
                        item.SubItems.Add(errorMessages[errorCode]);
                    else
                        item.SubItems.Add(errorCode.ToString());
                    item.ForeColor = MessageColor[(int) MessageType.Error];
                }


                item.SubItems.Add(msg);

                // BeginInvoke queues the add on the thread that owns the list, so DisplayData
                // returns without waiting for it. The new row is then scrolled into view.
                FMPMonitoring.fmp_Monitoring.frameLogging.BeginInvoke((EventHandler)((e, i) =>
                {
                    FMPMonitoring.fmp_Monitoring.frameLogging.Items.Add(item);
                    FMPMonitoring.fmp_Monitoring.frameLogging.Items[FMPMonitoring.fmp_Monitoring.frameLogging.Items.Count - 1].EnsureVisible();

                }
                ));
            }
		}

        // This routine converts a byte array into a hexadecimal string, one byte per group
        public static string ByteToHex(byte[] comByte)
        {
            StringBuilder builder = new StringBuilder(comByte.Length * 3);
            // Each byte becomes two uppercase hex digits and a space, so {0x0A, 0xFF} gives "0A FF
            // " with a trailing space.
            foreach (byte data in comByte)
                builder.Append(Convert.ToString(data, 16).PadLeft(2, '0').PadRight(3, ' '));
            return builder.ToString().ToUpper();
        }

        /// <summary>
        /// The numeric values index MessageColor, so Incoming is blue, Outgoing green and Error
        /// red.
        /// </summary>
        public enum MessageType
        { 
            Incoming,
            Outgoing,
            Normal,
            Warning,
            Error

        };

        /// <summary>
        /// Indexed by function code, matching the FUNCTION_CODE values 1 to 7; entry 0 stands for
        /// no function.
        /// </summary>
        static readonly string []codes = { "NULL", "NEGO", "OPEN", "CLOSE", "READ", "WRITE", "OPE", "STAT" };
	
        static readonly Color[]MessageColor = { Color.Blue, Color.Green, Color.Black, Color.Orange, Color.Red };
		private System.ComponentModel.IContainer components = null;


        static readonly Dictionary<UInt16, string> errorMessages = new Dictionary<UInt16, string>
        {
            {ERROR_CODES.UNSPECIFIED_ERROR, "GENERR"},
            {ERROR_CODES.FRAME_INV_LGTH, "FRMLGTH"},
            {ERROR_CODES.HEADER_INV_LGTH, "HEADLGTH"},
            {ERROR_CODES.MESSAGE_INV_LGTH, "MESSLGTH"},
            {ERROR_CODES.UNKNOWN_CODE, "UNKCODE"},
            {ERROR_CODES.UNKNOWN_SUBCODE, "UKNSCODE"},
            {ERROR_CODES.SEQUENCEMENT_ERROR, "ERRSEQ"},
            {ERROR_CODES.UNKWOWN_CLIENTID, "UKNCLID"},
            {ERROR_CODES.UNKWOWN_FID, "UKNFID"},
            {ERROR_CODES.UNKNOWN_DID, "UKNDID"},
            {ERROR_CODES.MAXNB_CLIENT_REACHED, "MAXCLID"},
            {ERROR_CODES.MAXNB_FID_REACHED, "MAXFID"},
            {ERROR_CODES.MAXNB_DID_REACHED, "MAXDID"},
        };


		public FMPMonitoring()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

            // Add any constructor code after InitializeComponent call
            fmp_Monitoring = this;
		}

  
		// This routine is used when clicking on the clear button, log is reset
		private void clearButton_Click (object sender, System.EventArgs e)
		{
			fmp_Monitoring.frameLogging.Items.Clear();
		}


		// This routine it used when clacking on saveButton, monitoring will be save as csv file
		private void saveButton_Click(object sender, System.EventArgs e)
		{
            System.Text.UTF8Encoding utf8Encoding = new System.Text.UTF8Encoding();

			// Create and open a new save file dialog with a suggested file name and extension.
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "csv files (*.csv)|*.csv";

			sfd.InitialDirectory = @"D:\";

			if(sfd.ShowDialog()==DialogResult.OK)
			{
				string s = sfd.FileName;
                StringBuilder data = new StringBuilder();
                // The first row holds the column texts, then each item gets one row. Zero-width
                // columns are left out of every row, so the columns stay aligned.
                WriteCSVRow(data, frameLogging.Columns.Count, i => frameLogging.Columns[i].Width > 0 , i => frameLogging.Columns[i].Text);

                for (int idx = 0; idx < frameLogging.Items.Count; idx++)
                    WriteCSVRow(data, frameLogging.Columns.Count, i => frameLogging.Columns[i].Width > 0, i => frameLogging.Items[idx].SubItems[i].Text);

                // Overwrites any existing file with that name.
                File.WriteAllText(s, data.ToString());
			}

			//Releases all resources used by this Dialog.
			sfd.Dispose();
		}

        // Delimetered row
        private void WriteCSVRow(StringBuilder result, int itemsCount, Func<int, bool> isColumnNeeded, Func<int, string> columnValue)
        {
            bool isFirstTime = true;

            for (int i = 0; i < itemsCount; i++)
            {
                if (!isColumnNeeded(i))
                {
                    continue;
                }

                // A separator goes only between values, so three visible cells Rx, READ and 04
                // give "Rx";"READ";"04".
                if (!isFirstTime)
                {
                    result.Append(";");
                }
                isFirstTime = false;

                result.Append(string.Format("\"{0}\"", columnValue(i)));
            }
            result.AppendLine();
        }


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.frameLogging = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.saveButton = new System.Windows.Forms.Button();
            this.clearButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.frameLogging);
            this.groupBox1.Controls.Add(this.saveButton);
            this.groupBox1.Controls.Add(this.clearButton);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(583, 301);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Frames";
            // 
            // frameLogging
            // 
            this.frameLogging.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.frameLogging.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.frameLogging.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.frameLogging.Location = new System.Drawing.Point(8, 23);
            this.frameLogging.Margin = new System.Windows.Forms.Padding(4);
            this.frameLogging.Name = "frameLogging";
            this.frameLogging.Size = new System.Drawing.Size(567, 231);
            this.frameLogging.TabIndex = 7;
            this.frameLogging.UseCompatibleStateImageBehavior = false;
            this.frameLogging.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "";
            this.columnHeader1.Width = 28;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "";
            this.columnHeader2.Width = 49;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "";
            this.columnHeader3.Width = 284;
            // 
            // saveButton
            // 
            this.saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.saveButton.Location = new System.Drawing.Point(475, 266);
            this.saveButton.Margin = new System.Windows.Forms.Padding(4);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(100, 28);
            this.saveButton.TabIndex = 6;
            this.saveButton.Text = "Save As...";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // clearButton
            // 
            this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.clearButton.Location = new System.Drawing.Point(8, 266);
            this.clearButton.Margin = new System.Windows.Forms.Padding(4);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(100, 28);
            this.clearButton.TabIndex = 5;
            this.clearButton.Text = "Clear";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // FMPMonitoring
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FMPMonitoring";
            this.Size = new System.Drawing.Size(583, 301);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
