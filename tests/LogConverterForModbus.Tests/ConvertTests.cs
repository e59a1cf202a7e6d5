/*
 * These xUnit tests cover the grid summaries, the script output and log-to-CSV conversion. Each
 * test builds its settings with small helpers, writes a synthetic binary log to a temp file and
 * compares the exact output text. In these logs the digit after the asterisk selects the
 * configured frame, while the node byte is always 1, which is why every Node column reads 1.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using LogConverterForModbus;
using Xunit;

namespace LogConverterForModbus.Tests
{
    public class ConvertTests
    {
        private static ModbusFrameProperty.FRAME Frame(ModbusFrameProperty.FUNCTION function, bool view, params ModbusFrameProperty.VALUE[] values)
        {
            // A single flag sets both NodeView and FunctionView, so a frame either gets both Node
            // and Function columns or neither.
            return new ModbusFrameProperty.FRAME { Function = function, NodeView = view, FunctionView = view, Value = values };
        }

        private static ModbusFrameProperty.VALUE Value(ModbusFrameProperty.TYPE type, ModbusFrameProperty.ENDIAN endian = ModbusFrameProperty.ENDIAN.Big, string title = "")
        {
            return new ModbusFrameProperty.VALUE { Type = type, Endian = endian, Title = title };
        }

        /// <summary>
        /// writes the log, converts it with the settings and returns the CSV text
        /// </summary>
        private static string Convert(byte[] log, params ModbusFrameProperty.FRAME[] frames)
        {
            string log_path = Path.GetTempFileName();
            string csv_path = Path.GetTempFileName();
            File.WriteAllBytes(log_path, log);
            new DataConvert.DataConvertParametric(new ModbusFrameProperty { Frame = frames }).Convert(log_path, csv_path);
            // The CSV is read back with Encoding.Default, the same encoding the multibyte
            // pass-through test encodes its text with.
            return File.ReadAllText(csv_path, Encoding.Default);
        }

        /// <summary>
        /// "*n" then a response of node 1 and the function, its data and a CRC that the converter does not read
        /// </summary>
        private static byte[] Response(int n, int function, params byte[] data)
        {
            // Record layout: '*', a frame digit, node 1, function code, byte count taken from
            // data.Length, the data, then two zero CRC bytes.
            return new byte[] { 0x2a, (byte)('0' + n), 1, (byte)function, (byte)data.Length }.Concat(data).Concat(new byte[] { 0, 0 }).ToArray();
        }

        private static string Rows(params string[] rows)
        {
            return string.Concat(rows.Select(row => row + Environment.NewLine));
        }

        [Fact]
        public void GridSummariesShowFrameValueAndTime()
        {
            var frame = Frame(ModbusFrameProperty.FUNCTION.Input, true, Value(ModbusFrameProperty.TYPE.Float, title: "Temp"), Value(ModbusFrameProperty.TYPE.Int16));
            frame.WaitTime = new ModbusFrameProperty.TIME { Value = 500, Unit = ModbusFrameProperty.UNIT.MS };
            // The frame summary lists each value by its title, or by its type when the title is
            // empty; the value summary is title, type and endian; the time summary is the value
            // followed by the unit.
            Assert.Equal("1 Input 1 Temp Int16", TypeDescriptor.GetConverter(frame).ConvertToString(frame));
            Assert.Equal("Temp Float Big", TypeDescriptor.GetConverter(frame.Value[0]).ConvertToString(frame.Value[0]));
            Assert.Equal("500MS", TypeDescriptor.GetConverter(frame.WaitTime).ConvertToString(frame.WaitTime));
        }

        [Fact]
        public void ScriptHasDateStampAndQueryWithCrc()
        {
            var input = Frame(ModbusFrameProperty.FUNCTION.Input, true, Value(ModbusFrameProperty.TYPE.Int16));
            input.WaitTime = new ModbusFrameProperty.TIME { Value = 500, Unit = ModbusFrameProperty.UNIT.MS };
            var param = new ModbusFrameProperty { Frame = new[] { Frame(ModbusFrameProperty.FUNCTION.DateTime, false, Value(ModbusFrameProperty.TYPE.Through)), input } };
            string path = Path.GetTempFileName();

            Assert.True(ScriptFile.WriteFile(path, param));
            // The first frame has no wait time set and is written with 1S. The second frame's
            // query asks for register 0000 with a count of 0001, and the last four hex digits are
            // its CRC.
            Assert.Equal(Rows("#f:ENCODE *", "", "#LOOP", "", "  #WAIT TIME 1S", "  #LOG *120@Y/@M/@D,@h:@m:@s",
                "", "  #WAIT TIME 500MS", "  #LOG *2", "  :01040000000131CA", "", "#END"), File.ReadAllText(path));
        }

        [Fact]
        public void LogBecomesCsvWithTitleRow()
        {
            // 0x2a in the data is logged as "**"
            byte[] log = Response(1, 4, 0, 0x2a, 0x2a, 0xff, 0xfe).Concat(Response(1, 4, 0, 1, 0, 2)).ToArray();
            string csv = Convert(log, Frame(ModbusFrameProperty.FUNCTION.Input, true,
                Value(ModbusFrameProperty.TYPE.Int16, title: "A"), Value(ModbusFrameProperty.TYPE.UInt16, title: "B")));
            // Trace: 00 2A as Int16 gives 42, and FF FE as UInt16 gives 65534.
            Assert.Equal(Rows("Node,Function,A,B", "1,Input,42,65534", "1,Input,1,2"), csv);
        }

        [Fact]
        public void RegisterCountFollowsType()
        {
            var types = (ModbusFrameProperty.TYPE[])Enum.GetValues(typeof(ModbusFrameProperty.TYPE));
            var frame = Frame(ModbusFrameProperty.FUNCTION.Input, true, types.Select(type => Value(type)).ToArray());
            // Int16, UInt16, Bit: 1; Float, Int32, UInt32: 2; Double: 4; Through: 0
            Assert.Equal(13, frame.NofValue);
        }

        [Fact]
        public void EndianSetsByteOrder()
        {
            byte[] log = Response(1, 3, 1, 2, 1, 2, 0x41, 0x20, 0, 0, 0, 0, 0, 0, 0, 0, 0x24, 0x40);
            string csv = Convert(log, Frame(ModbusFrameProperty.FUNCTION.Holding, false,
                Value(ModbusFrameProperty.TYPE.Int16), Value(ModbusFrameProperty.TYPE.Int16, ModbusFrameProperty.ENDIAN.Little),
                Value(ModbusFrameProperty.TYPE.Float), Value(ModbusFrameProperty.TYPE.Double, ModbusFrameProperty.ENDIAN.Little)));
            // Trace: 01 02 big-endian is 258 and little-endian is 513; 41 20 00 00 as a big-endian
            // float is 10; the eight bytes ending 24 40, read little-endian, make the double
            // 0x4024000000000000, which is 10. With no views and empty titles, the expected output
            // has no header row.
            Assert.Equal(Rows("258,513,10,10"), csv);
        }

        [Fact]
        public void BitsRunLowFirstAndMissingBitsStayBlank()
        {
            var bit = Value(ModbusFrameProperty.TYPE.Bit);
            string csv = Convert(Response(1, 1, 0x05), Frame(ModbusFrameProperty.FUNCTION.Coil, false, Enumerable.Repeat(bit, 10).ToArray()));
            // 0x05 is binary 00000101, read low bit first. Only one data byte is present, so bits
            // 9 and 10 are written as a single space.
            Assert.Equal(Rows("1,0,1,0,0,0,0,0, , "), csv);
        }

        [Fact]
        public void PassThroughTextAndEndMarkerKeepRow()
        {
            // multibyte text in the output's encoding passes through unchanged
            byte[] text = new byte[] { 0x2a, (byte)'F' }.Concat(Encoding.Default.GetBytes("x温度\n")).Concat(new byte[] { 0x2a, (byte)'E' }).ToArray();
            byte[] log = Response(1, 4, 0, 1).Concat(text).Concat(Response(1, 4, 0, 2)).ToArray();
            string csv = Convert(log, Frame(ModbusFrameProperty.FUNCTION.Input, false, Value(ModbusFrameProperty.TYPE.Int16)));
            // The expected text shows the pending row's value followed directly by the
            // passed-through text, and the next response then starts its own row.
            Assert.Equal("1x温度\n" + Rows("2"), csv);
        }

        [Fact]
        public void FrameMissingFromLogLeavesBlankColumns()
        {
            var frames = Enumerable.Range(0, 3).Select(i => Frame(ModbusFrameProperty.FUNCTION.Input, true, Value(ModbusFrameProperty.TYPE.Int16))).ToArray();
            // the last row skips the last frame for one beyond the settings, which writes nothing
            byte[] log = new[] { Response(1, 4, 0, 1), Response(3, 4, 0, 3), Response(1, 4, 0, 1), Response(2, 4, 0, 2), Response(3, 4, 0, 3),
                Response(1, 4, 0, 1), Response(2, 4, 0, 2), Response(4, 4, 0, 4) }.SelectMany(r => r).ToArray();
            // Empty titles still get a column, giving "Node,Function," per frame. Row one skips
            // frame 2, so its three columns become spaces. Frame digit 4 has no settings, so row
            // three's third frame stays blank.
            Assert.Equal(Rows("Node,Function,,Node,Function,,Node,Function,",
                "1,Input,1, , , ,1,Input,3", "1,Input,1,1,Input,2,1,Input,3", "1,Input,1,1,Input,2, , , "), Convert(log, frames));
        }
    }
}
