/*
 * Provides the main window, where the user edits Modbus frame settings in a property grid and then
 * either writes a logger script or converts a recorded log into CSV. Both buttons read the same
 * settings object that the grid edits, so whatever is in the grid at the time of the click is what
 * gets used. Conversion runs on a worker task while a modal progress dialog blocks the window. The
 * dialog's Shown handler starts that work and closes the dialog when it ends. Any exception is
 * carried out of the handler and shown only after the dialog has returned.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LogConverterForModbus
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// settings edited in the grid and used by both the script and the conversion
        /// </summary>
        private ModbusFrameProperty m_param = new ModbusFrameProperty();

        /// <summary>
        /// constructor
        /// </summary>
        public FormMain()
        {
            InitializeComponent();
            // The grid edits m_param in place, so no copy step is needed before the buttons use
            // it.
            propertyGridSetting.SelectedObject = m_param;
        }

        /// <summary>
        /// write the logger script to the file the user picks
        /// </summary>
        private void buttonScript_Click(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Title = "スクリプトの保存先";
                // Cancelling writes nothing.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // Any exception from writing is shown as a message rather than escaping the
                    // click handler.
                    ScriptFile.WriteFile(dialog.FileName, m_param);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// convert a log file into CSV while the busy dialog is shown
        /// </summary>
        private void buttonConvert_Click(object sender, EventArgs e)
        {
            string log_path;
            string csv_path;
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = "ログファイルを開く";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                log_path = dialog.FileName;
            }
            using (var dialog = new SaveFileDialog())
            {
                dialog.Title = "CSVの保存先";
                dialog.Filter = "CSVファイル (*.csv)|*.csv|すべてのファイル (*.*)|*.*";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                csv_path = dialog.FileName;
            }

            // Captured by the Shown lambda and read only after ShowDialog returns, so the error is
            // reported once the progress dialog has closed.
            Exception error = null;
            using (var progress = new FormProgress())
            {
                // FormProgress leaves its position to the caller: centre it over this window.
                progress.Location = new Point(Left + (Width - progress.Width) / 2, Top + (Height - progress.Height) / 2);
                // Starting the work from Shown makes sure the dialog is already on screen, so the
                // Close call below always has an open dialog to end.
                progress.Shown += async (s, ev) =>
                {
                    try
                    {
                        // Task.Run keeps the file work off the UI thread so the dialog stays
                        // responsive. A new converter is built on each run from the current
                        // settings.
                        await Task.Run(() => new DataConvert.DataConvertParametric(m_param).Convert(log_path, csv_path));
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    // Runs after success or failure alike; closing the dialog is what lets
                    // ShowDialog return.
                    progress.Close();
                };
                progress.ShowDialog(this);
            }
            if (error != null)
            {
                MessageBox.Show(this, error.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
