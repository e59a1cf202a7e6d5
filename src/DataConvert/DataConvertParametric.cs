/*
 * Converts a binary capture into comma-separated text, with rows made from groups of frames.
 * Convert reads the input byte by byte and treats the byte after an escape byte as a command. A
 * second escape byte stands for one literal data byte, 'F' starts pass-through text and 'E' ends
 * it. Any other byte starts a frame whose number is that byte read as a digit. OnByte buffers
 * frame bytes until the length byte says the frame is complete, then OnFrame decodes the values by
 * the layout for that frame number and writes them through WriteColumn. OnNewFrame decides row
 * breaks and fills skipped layouts with blank columns, and all of these share the writer, the
 * frame position and the column flags.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace DataConvert
{
    /// <summary>
    /// Holds the state of one conversion. Convert resets the frame position and column flags but
    /// keeps the configured layouts.
    /// </summary>
    class DataConvertParametric
    {
        /// <summary>
        /// Marks the next byte as a command. Two in a row stand for one data byte of this value.
        /// </summary>
        private const byte ESCAPE_CODE = 0x2a;

        /// <summary>
        /// Frame layouts, indexed by frame number minus one. Each says whether node and function
        /// columns appear and which values follow.
        /// </summary>
        private LogConverterForModbus.ModbusFrameProperty m_param;

        /// <summary>
        /// Stays true until a column is written or the first row starts, so the first row gets no
        /// leading line break.
        /// </summary>
        private bool m_first_line = true;

        /// <summary>
        /// True while no column has been written in the current row, so WriteColumn puts a comma
        /// only between columns.
        /// </summary>
        private bool m_left_column = true;

        /// <summary>
        /// True from a frame marker until the frame completes or the next command arrives.
        /// </summary>
        private bool m_in_frame = false;

        /// <summary>
        /// True between the 'F' and 'E' commands, while bytes are copied straight to the output.
        /// </summary>
        private bool m_in_any = false;

        /// <summary>
        /// Number of the layout the next frame in the row should use. A frame number below it
        /// begins a new row.
        /// </summary>
        private int m_frame_number = 0;

        MemoryStream m_frame_buffer = null;

        /// <summary>
        /// Counts the bytes buffered so far in the current frame, which is how the length byte is
        /// found.
        /// </summary>
        private int m_frame_counter = 0;

        /// <summary>
        /// Bytes left before the frame is complete. It is -1 until the length byte arrives, so a
        /// frame cannot end earlier.
        /// </summary>
        private int m_remain_counter = 0;

        private const int FUNCTIONCODE_INDEX = 1;

        private const int DATABYTE_INDEX = 2;

        private const int READ_INPUT_STATUS = 1;

        private const int READ_HOLDING_REGISTER = 3;

        private const int READ_INPUT_REGISTER = 4;

        StreamWriter m_fs_out = null;

        /// <summary>
        /// Set by the 'E' command so the next row break is not written after pass-through text.
        /// </summary>
        bool m_omit_newline = false;

        /// <summary>
        /// Keeps state between calls, so a multi-byte character fed one byte at a time is decoded
        /// once its last byte arrives.
        /// </summary>
        Decoder m_any_decoder = Encoding.Default.GetDecoder();

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="param"></param>
        public DataConvertParametric(LogConverterForModbus.ModbusFrameProperty param)
        {
            m_param = param;
        }

        /// <summary>
        /// write one column
        /// </summary>
        /// <param name="value"></param>
        private void WriteColumn(string value)
        {
            if (m_left_column)
            {
                m_left_column = false;
            }
            else
            {
                m_fs_out.Write(",");
            }
            m_fs_out.Write(value);
            // Marks that the output has content, so the next row start in OnNewFrame writes a line
            // break. This is how the title row gets ended.
            m_first_line = false;
        }

        /// <summary>
        /// on frame
        /// </summary>
        /// <param name="frame">frame</param>
        private void OnFrame(byte[] frame)
        {
            // At least the node, function and length bytes are needed, since the length is read
            // from index 2.
            if (frame.Length < 3)
            {
                return;
            }
            // A frame number outside the configured layouts, 0 or beyond the last, is ignored and
            // writes no columns.
            if (m_frame_number < 1 || m_param.Frame.Length < m_frame_number)
            {
                return;
            }
            // pointer
            int index = 0;
            // remain bytes
            int remain = frame[DATABYTE_INDEX];
            // bit buffer 
            int bit_buffer = 0;

            // bit pointer
            int bit_point = 8;

            // Takes the layout and advances the position, so a frame with the next number
            // continues this row while a repeat starts a new one. Example: after frame 2 the
            // position is 3, so a frame 3 continues and a frame 2 gives 2 < 3 in OnNewFrame. A
            // frame that returns early above leaves the position unchanged.
            LogConverterForModbus.ModbusFrameProperty.FRAME fp = m_param.Frame[m_frame_number++ - 1];
            if (fp.NodeView)
            {
                WriteColumn(frame[index] + "");
            }
            index++;
            if (fp.FunctionView)
            {
                int f_code = frame[FUNCTIONCODE_INDEX];
                // Enum.GetName returns null for a code with no named member, and then the number
                // itself is written.
                string f_name = Enum.GetName(typeof(LogConverterForModbus.ModbusFrameProperty.FUNCTION), f_code);
                if(f_name == null)
                {
                    f_name = "" + f_code;
                }
                WriteColumn(f_name);
            }
            index++;
            // skip length
            index++;

            // Values are read in layout order from index 3. Each must fit both the count left from
            // the length byte and the bytes actually buffered. Otherwise the value writes no
            // column and later values still try their own reads.
            foreach (LogConverterForModbus.ModbusFrameProperty.VALUE vp in fp.Value)
            {
                switch (vp.Type)
                {
                    case LogConverterForModbus.ModbusFrameProperty.TYPE.Int16:
                        // check
                        if (remain < 2)
                        {
                            break;
                        }
                        if (frame.Length < index + 2)
                        {
                            break;
                        }
                        byte[] int16_bytes = new byte[2];
                        Array.Copy(frame, index, int16_bytes, 0, 2);
                        // The bytes are reversed when the value's endian differs from the machine
                        // order that BitConverter reads.
                        if((vp.Endian == LogConverterForModbus.ModbusFrameProperty.ENDIAN.Little) != BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(int16_bytes);
                        }
                        WriteColumn("" + BitConverter.ToInt16(int16_bytes, 0));
                        index += 2;
                        remain -= 2;
                        break;
                    case LogConverterForModbus.ModbusFrameProperty.TYPE.UInt16:
                        // check
                        if (remain < 2)
                        {
                            break;
                        }
                        if (frame.Length < index + 2)
                        {
                            break;
                        }
                        byte[] uint16_bytes = new byte[2];
                        Array.Copy(frame, index, uint16_bytes, 0, 2);
                        if ((vp.Endian == LogConverterForModbus.ModbusFrameProperty.ENDIAN.Little) != BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(uint16_bytes);
                        }
                        WriteColumn("" + BitConverter.ToUInt16(uint16_bytes, 0));
                        index += 2;
                        remain -= 2;
                        break;
                    case LogConverterForModbus.ModbusFrameProperty.TYPE.Float:
                        if (remain < 4)
                        {
                            break;
                        }
                        if (frame.Length < index + 4)
                        {
                            break;
                        }
                        byte[] float_bytes = new byte[4];
                        Array.Copy(frame, index, float_bytes, 0, 4);
                        if ((vp.Endian == LogConverterForModbus.ModbusFrameProperty.ENDIAN.Little) != BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(float_bytes);
                        }
                        // Formatted with en-US so the decimal separator is a period, never a comma
                        // that would split the column.
                        WriteColumn(BitConverter.ToSingle(float_bytes, 0).ToString(CultureInfo.CreateSpecificCulture("en-US")));
                        index += 4;
                        remain -= 4;
                        break;
                    case LogConverterForModbus.ModbusFrameProperty.TYPE.Double:
                        if (remain < 8)
                        {
                            break;
                        }
                        if (frame.Length < index + 8)
                        {
                            break;
                        }
                        byte[] double_bytes = new byte[8];
                        Array.Copy(frame, index, double_bytes, 0, 8);
                        if ((vp.Endian == LogConverterForModbus.ModbusFrameProperty.ENDIAN.Little) != BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(double_bytes);
                        }
                        WriteColumn(BitConverter.ToDouble(double_bytes, 0).ToString(CultureInfo.CreateSpecificCulture("en-US")));
                        index += 8;
                        remain -= 8;
                        break;
                    case LogConverterForModbus.ModbusFrameProperty.TYPE.Int32:
                        if (remain < 4)
                        {
                            break;
                        }
                        if (frame.Length < index + 4)
                        {
                            break;
                        }
                        byte[] int32_bytes = new byte[4];
                        Array.Copy(frame, index, int32_bytes, 0, 4);
                        if ((vp.Endian == LogConverterForModbus.ModbusFrameProperty.ENDIAN.Little) != BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(int32_bytes);
                        }
                        WriteColumn("" + BitConverter.ToInt32(int32_bytes, 0));
                        index += 4;
                        remain -= 4;
                        break;
                    case LogConverterForModbus.ModbusFrameProperty.TYPE.UInt32:
                        if (remain < 4)
                        {
                            break;
                        }
                        if (frame.Length < index + 4)
                        {
                            break;
                        }
                        byte[] uint32_bytes = new byte[4];
                        Array.Copy(frame, index, uint32_bytes, 0, 4);
                        if ((vp.Endian == LogConverterForModbus.ModbusFrameProperty.ENDIAN.Little) != BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(uint32_bytes);
                        }
                        WriteColumn("" + BitConverter.ToUInt32(uint32_bytes, 0));
                        index += 4;
                        remain -= 4;
                        break;
                    case LogConverterForModbus.ModbusFrameProperty.TYPE.Bit:
                        // new byte
                        if (bit_point >= 8)
                        {
                            // bit_point starts at 8, so the first Bit value loads a byte and the
                            // next seven Bit values reuse it, low bit first. Example: 0x05 gives
                            // 1, 0, 1, 0, 0, 0, 0, 0. A partly used byte carries over past other
                            // value types in between.
                            if (remain < 1)
                            {
                                // A missing byte still writes a blank column, unlike the numeric
                                // types, and continue moves on to the next value.
                                WriteColumn(" ");
                                continue;
                            }
                            if (frame.Length < index + 1)
                            {
                                WriteColumn(" ");
                                continue;
                            }
                            bit_buffer = frame[index];
                            bit_point = 0;
                            index++;
                            remain--;
                        }
                        WriteColumn((bit_buffer & (1 << bit_point)) != 0 ? "1" : "0");
                        bit_point++;
                        break;
                    // Writes the whole frame, header included, as ASCII text without advancing
                    // index or remain.
                    case LogConverterForModbus.ModbusFrameProperty.TYPE.Through:
                        // ascii
                        WriteColumn(Encoding.ASCII.GetString(frame));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// on title
        /// </summary>
        private void OutputTitle()
        {
            // The title row is written only if some layout shows node or function or has a titled
            // value. Otherwise the output starts with data.
            bool omit_title = true;
            // Display judgment
            foreach (LogConverterForModbus.ModbusFrameProperty.FRAME fp in m_param.Frame)
            {
                if(fp.NodeView)
                {
                    omit_title = false;
                }
                if (fp.FunctionView)
                {
                    omit_title = false;
                }
                foreach (LogConverterForModbus.ModbusFrameProperty.VALUE vp in fp.Value)
                {
                    if(!string.IsNullOrEmpty(vp.Title))
                    {
                        omit_title = false;
                    }
                }
            }

            // Display Title
            if (!omit_title)
            {
                // Headings follow the same layout order and column choices as a full data row, so
                // each sits over its column, and an untitled value still takes a column.
                foreach (LogConverterForModbus.ModbusFrameProperty.FRAME fp in m_param.Frame)
                {
                    if (fp.NodeView)
                    {
                        WriteColumn("Node");
                    }
                    if (fp.FunctionView)
                    {
                        WriteColumn("Function");
                    }
                    foreach (LogConverterForModbus.ModbusFrameProperty.VALUE vp in fp.Value)
                    {
                        WriteColumn(vp.Title);
                    }
                }
            }
        }

        /// <summary>
        /// on output null frame
        /// </summary>
        /// <param name="f_n"></param>
        private void OutputNullFrame(int f_n)
        {
            // Writes one blank column for each column the layout would fill, which keeps later
            // layouts aligned when a frame number is skipped.
            if (f_n < 1 || m_param.Frame.Length < f_n)
            {
                return;
            }

            // The caller has already moved m_frame_number on, so the layout is taken from f_n.
            LogConverterForModbus.ModbusFrameProperty.FRAME fp = m_param.Frame[f_n - 1];
            if (fp.NodeView)
            {
                WriteColumn(" ");
            }
            if (fp.FunctionView)
            {
                WriteColumn(" ");
            }
            foreach (LogConverterForModbus.ModbusFrameProperty.VALUE vp in fp.Value)
            {
                WriteColumn(" ");
            }
        }

        /// <summary>
        /// on New frame
        /// </summary>
        /// <param name="f_n">frame-number</param>
        private void OnNewFrame(int f_n)
        {
            // A number below the position starts a new row. The first row gets no line break, and
            // after 'E' the break is skipped, though the row still restarts at the left column.
            if (f_n < m_frame_number)
            {
                if (m_first_line)
                {
                    m_first_line = false;
                }
                else
                {
                    if (!m_omit_newline)
                    {
                        m_fs_out.Write(Environment.NewLine);
                    }
                }
                m_left_column = true;
            }
            m_omit_newline = false;
            // Fills layouts between the position and f_n with blanks. Example: after frame 1 the
            // position is 2, so a frame 4 writes blanks for layouts 2 and 3.
            while (m_frame_number < f_n)
            {
                OutputNullFrame(m_frame_number++);
            }
            // Also moves the position down when f_n is below it, as after a new row starts.
            m_frame_number = f_n;
        }

        /// <summary>
        /// on Last NewLine
        /// </summary>
        private void LastNewLine()
        {
            // Ends the last row only if a column was written since the row began.
            if (!m_left_column)
            {
                m_fs_out.Write(Environment.NewLine);
            }
        }

        /// <summary>
        /// on byte
        /// </summary>
        /// <param name="c">byte</param>
        private void OnByte(int c)
        {
            if (m_in_any)
            {
                // In pass-through mode bytes go to the output unchanged, with no column handling.
                // They are decoded in the output's encoding, so writing re-encodes the same bytes.
                // A character split over several bytes comes out with its last byte.
                byte[] bytes = new byte[] { (byte)c };
                char[] chars = new char[m_any_decoder.GetCharCount(bytes, 0, 1)];
                m_any_decoder.GetChars(bytes, 0, 1, chars, 0);
                m_fs_out.Write(chars);
                return;
            }
            if (m_in_frame)
            {
                m_frame_buffer.WriteByte((byte)c);
                // The third byte, at index 2, is the length L. It sets the count to L + 2, which
                // this same byte then decrements. Example: L = 4 leaves 5, so the frame completes
                // after 5 more bytes, 8 in all.
                if (m_frame_counter++ == DATABYTE_INDEX)
                {
                    m_remain_counter = c + 2;
                }
                if (m_remain_counter > 0)
                {
                    if (--m_remain_counter <= 0)
                    {
                        OnFrame(m_frame_buffer.ToArray());
                        m_in_frame = false;
                    }
                }
            }
        }

        /// <summary>
        /// input file path
        /// </summary>
        /// <param name="in_path"></param>
        /// <param name="out_path"></param>
        /// <returns></returns>
        public bool Convert(string in_path, string out_path)
        {
            // int.MaxValue makes the first frame number smaller, so the first frame always starts
            // a row through OnNewFrame.
            m_frame_number = int.MaxValue;
            m_first_line = true;
            m_left_column = true;
            // A failed open or write throws rather than returning false, so a returned result is
            // always true.
            using (FileStream fin = new FileStream(in_path, FileMode.Open, FileAccess.Read))
            {
                using (StreamWriter fout = new StreamWriter(out_path, false, Encoding.Default))
                {

                    int c;
                    bool escape = false;
                    m_in_frame = false;
                    m_fs_out = fout;

                    // on title
                    OutputTitle();

                    while ((c = fin.ReadByte()) != -1)
                    {
                        if (escape)
                        {
                            if (c == ESCAPE_CODE)
                            {
                                // Two escape bytes give one escape byte to the frame buffer or to
                                // the pass-through output.
                                OnByte(c);
                            }
                            else
                            {
                                // Any other command first closes an open frame, decoding whatever
                                // was buffered even if it is shorter than its length byte says.
                                if (m_in_frame)
                                {
                                    OnFrame(m_frame_buffer.ToArray());
                                    m_in_frame = false;
                                    m_in_any = false;
                                }
                                // 'E' ends pass-through and suppresses the next row break.
                                if (c == 'E')
                                {
                                    m_in_any = false;
                                    m_omit_newline = true;
                                }
                                else if (c == 'F')
                                {
                                    m_in_any = true;
                                }
                                else
                                {
                                    // Any other byte starts a frame. A digit gives its frame
                                    // number and a non-digit falls back to 1.
                                    m_in_frame = true;
                                    int frame_number;
                                    try
                                    {
                                        frame_number = int.Parse(new string(new char[] { (char)c }));
                                    }
                                    catch
                                    {
                                        frame_number = 1;
                                    }
                                    OnNewFrame(frame_number);
                                    m_frame_buffer = new MemoryStream();
                                    m_frame_counter = 0;
                                    m_remain_counter = -1;
                                }
                            }
                            escape = false;
                        }
                        else if (c == ESCAPE_CODE)
                        {
                            escape = true;
                        }
                        else
                        {
                            // OnByte drops bytes that arrive outside a frame and outside
                            // pass-through.
                            OnByte(c);
                        }
                    }
                    LastNewLine();
                }
            }
            return true;
        }
    }
}
