/*
 * Writes a logger script from a ModbusFrameProperty: a header, then a #LOOP block holding, per
 * frame, a wait line and a numbered log line followed by either the frame's date-time format or a
 * hex-encoded Modbus RTU read query, then #END. MakeFrame builds each query and modbusRTU_CRC
 * supplies its checksum.
 */
using System;
using System.IO;


namespace LogConverterForModbus
{
    class ScriptFile
    {
        public static bool WriteFile(string path, ModbusFrameProperty param)
        {
            using (var writer = new StreamWriter(path))
            {
                writer.WriteLine("#f:ENCODE *");
                writer.WriteLine();

                writer.WriteLine("#LOOP");
                int lognum = 0;
                foreach (var frame in param.Frame)
                {
                    writer.WriteLine();
                    writer.WriteLine(string.Format("  #WAIT TIME {0}{1}", frame.WaitTime.Value, frame.WaitTime.Unit));
                    // Log numbers start at 1 and rise once per frame, date-time frames included.
                    writer.Write(string.Format("  #LOG *{0}", ++lognum));
                    if (frame.Function == ModbusFrameProperty.FUNCTION.DateTime)
                    {
                        // The format goes on the same line as the log number, and no query line
                        // follows.
                        writer.WriteLine(frame.Format);
                    }
                    else
                    {
                        writer.WriteLine();
                        byte[] buff = MakeFrame(frame);
                        writer.Write("  :");
                        foreach (int c in buff)
                        {
                            writer.Write(string.Format("{0:X2}", c));
                        }
                        writer.WriteLine();
                    }
                }

                writer.WriteLine();
                writer.WriteLine("#END");
            }


            return true;
        }

        private static byte[] MakeFrame(ModbusFrameProperty.FRAME frame)
        {
            var mStream = new MemoryStream();
            var Writer = new BinaryWriter(mStream);

            Writer.Write((byte)frame.Node);
            Writer.Write((byte)frame.Function);
            // Register is 1-based in the grid but 0-based on the wire; e.g. Register 300 becomes
            // 299, written as high byte 1 then low byte 0x2B.
            int reg = frame.Register - 1;
            Writer.Write((byte)((reg) / 256));
            Writer.Write((byte)reg);
            Writer.Write((byte)(frame.NofValue / 256));
            Writer.Write((byte)(frame.NofValue));
            Writer.Flush();

            // The CRC covers the six bytes written so far and is appended low byte first, as
            // Modbus RTU requires.
            uint crc = modbusRTU_CRC(mStream.ToArray());
            Writer.Write((byte)crc);
            Writer.Write((byte)(crc / 256));
            Writer.Flush();

            return mStream.ToArray();
        }

        private static uint modbusRTU_CRC(byte[] buffer)
        {
            unchecked
            {
                // Modbus CRC-16: start at 0xFFFF, XOR each byte into the low bits, then shift
                // right eight times, XORing 0xA001 whenever a 1 bit falls out.
                ushort crc = 0xFFFF;
                foreach (int a in buffer)
                {
                    crc ^= Convert.ToUInt16(a);
                    for (int i = 8; i > 0; --i)
                    {
                        if ((crc & 1) != 0) { crc >>= 1; crc ^= 0xA001; }
                        else crc >>= 1;
                    }
                }
                return crc;
            }
        }
    }



}
