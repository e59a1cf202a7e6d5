/*
 * Holds the editable polling setup that ScriptFile turns into a logger script: an array of frames,
 * each naming a node, function, start register and a list of values, plus the wait before its
 * query. The nested types carry category and description attributes for a property grid, and
 * MyExpandable lets each frame, value and wait time expand there while showing a one-line summary.
 * Arrays start with one default element filled in by the constructors, so a fresh object already
 * describes one frame reading one Int16.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace LogConverterForModbus
{
    public class ModbusFrameProperty
    {
        [CategoryAttribute("設定"), Description("Modbus上のクエリー、レスポンスの１回のやり取りを、フレームという単位で扱います。\n\r" +
            "同じノードの連続するレジスタがひとつのフレームで取得できます。\n\r" +
            "追加・削除は右側の「...」を押してください。")]
        public FRAME[] Frame { get; set; } = new FRAME[1];

        /// <summary>
        /// Values 1 to 4 match the Modbus read function codes and are written as the function byte
        /// of the query; DateTime is above the byte range and marks a frame that logs a date-time
        /// format instead of sending a query.
        /// </summary>
        public enum FUNCTION
        {
            Coil = 1,
            Status = 2,
            Input = 4,
            Holding = 3,
            DateTime = 1000,
        }

        public enum ENDIAN
        {
            Big,
            Little
        }

        /// <summary>
        /// Each type maps to a register count in NofValue; Through counts zero registers.
        /// </summary>
        public enum TYPE
        {
            Int16 = 0,
            UInt16 = 1,
            Float = 2,
            Double = 3,
            Int32 = 4,
            UInt32 = 5,
            Bit = 6,
            Through = 7,
        }

        public enum UNIT
        {
            MS,
            S,
            M,
        }

        /// <summary>
        /// Fills the one default slot so Frame does not start with a null entry.
        /// </summary>
        public ModbusFrameProperty()
        {
            for (int i = 0; i < Frame.Length; i++)
            {
                Frame[i] = new FRAME();
            }
        }

        [TypeConverter(typeof(MyExpandable))]
        public class FRAME
        {
            [CategoryAttribute("フレーム"), Description("ノードアドレス（スレーブアドレス、デバイスアドレス）\r\n"+
                "日付時刻を付加する場合は無視されます。")]
            public int Node { get; set; } = 1;

            [CategoryAttribute("フレーム"), Description("Modbusから取得するデータの種類を指定します。\r\n" +
                "ロガーの日付時刻を付加する場合はDateTimeを指定してください。")]
            public FUNCTION Function { get; set; } = FUNCTION.Input;

            [CategoryAttribute("フレーム"), Description("ノードアドレスを出力項目に含めるかどうか。\r\n" +
                "日付時刻を付加する場合はFalseを指定してください。")]
            public bool NodeView { get; set; } = true;

            [CategoryAttribute("フレーム"), Description("ファンクションコードを出力項目に含めるかどうか。\r\n" +
                "日付時刻を付加する場合はFalseを指定してください。")]
            public bool FunctionView { get; set; } = true;

            [CategoryAttribute("フレーム"), Description("取得する、Modbus上のレジスタの開始アドレスを\r\n" +
                "1から始まるオフセット値で指定してください。\r\n" +
                "日付時刻を付加する場合は無視されます。")]
            public int Register { get; set; } = 1;

            [CategoryAttribute("フレーム"), Description("日付時刻取得の場合、その書式をロガーのLOG文の形式で指定してください。")]
            public string Format { get; set; } = "20@Y/@M/@D,@h:@m:@s";

            [CategoryAttribute("フレーム"), Description("値の変換方法などを設定します。\r\n" +
                "追加・削除は右側の「...」を押してください。")]
            public VALUE[] Value { get; set; } = new VALUE[1];


            [CategoryAttribute("フレーム"), Description("クエリーを送信するまでの待ち時間\r\n" +
                "この時間内に前のレスポンスの受信が完了している必要があります。")]
            public TIME WaitTime { get; set; } = new TIME();


            /// <summary>
            /// Sums the registers the frame's values occupy, which MakeFrame writes as the quantity
            /// to read: Bit, Int16 and UInt16 count 1, Int32, UInt32 and Float 2, Double 4, and
            /// Through 0. For example Float plus Double plus Int16 gives 2 + 4 + 1 = 7. Hidden from
            /// the grid because it is derived from Value.
            /// </summary>
            [Browsable(false)]
            public int NofValue
            {
                get
                {
                    int n = 0;
                    foreach(var item in Value)
                    {
                        switch(item.Type)
                        {
                            case TYPE.Bit:
                            case TYPE.UInt16:
                            case TYPE.Int16:
                                n += 1;
                                break;

                            case TYPE.Int32:
                            case TYPE.UInt32:
                            case TYPE.Float:
                                n += 2;
                                break;

                            case TYPE.Double:
                                n += 4;
                                break;
                        }
                    }
                    return n;
                }
            }

            /// <summary>
            /// Fills the default Value slot, so a new frame reads one Int16 (the enum's zero value)
            /// with Big endian and no title.
            /// </summary>
            public FRAME()
            {
                for (int i = 0; i < Value.Length; i++)
                {
                    Value[i] = new VALUE();
                }
            }
        }

        [TypeConverter(typeof(MyExpandable))]
        public class VALUE
        {
            [CategoryAttribute("値"), Description("値の種類\r\n" +
                "Coil, StatusはBitを指定してください。\r\n" +
                "Input, HoldingはBit以外を指定してください。\r\n" +
                "日付時刻を付加する場合はThroughを指定してください。")]
            public TYPE Type { get; set; }

            [CategoryAttribute("値"), Description("エンディアン（Bit、日付時刻の付加では無視されます）")]
            public ENDIAN Endian { get; set; }

            [CategoryAttribute("値"), Description("タイトル行に表示する文字列。\r\n" +
                "ひとつも指定が無ければ、タイトル行は出力されません。")]
            public string Title { get; set; } = "";
        }

        /// <summary>
        /// Wait before a frame's query; ScriptFile writes Value immediately followed by the Unit
        /// name, such as 1S for the defaults.
        /// </summary>
        [TypeConverter(typeof(MyExpandable))]
        public class TIME
        {
            public int Value { get; set; } = 1;
            public UNIT Unit { get; set; } = UNIT.S;
        }


        /// <summary>
        /// Claims conversion to the three nested types and renders them as summary strings so the
        /// grid shows a readable line beside each expandable entry; everything else falls back to
        /// ExpandableObjectConverter.
        /// </summary>
        protected class MyExpandable : ExpandableObjectConverter
        {
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(FRAME))
                {
                    return true;
                }

                if (destinationType == typeof(VALUE))
                {
                    return true;
                }

                if (destinationType == typeof(TIME))
                {
                    return true;
                }

                return base.CanConvertTo(context, destinationType);
            }



            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object _value, Type destinationType)
            {
                // Summarises a frame as node, function and start register followed by each value's
                // title, or its type when untitled; the defaults give "1 Input 1 Int16".
                if (destinationType == typeof(string) && _value is FRAME)
                {
                    FRAME frame = (FRAME)_value;
                    var sb = new StringBuilder();
                    sb.Append(string.Format("{0} {1} {2}", frame.Node, frame.Function, frame.Register));
                    foreach (var value in frame.Value)
                    {
                        // Skips null slots, which an array element holds until something assigns
                        // it.
                        if (value != null)
                        {
                            if (!string.IsNullOrEmpty(value.Title))
                            {
                                sb.Append(" " + value.Title);
                            }
                            else
                            {
                                sb.Append(" " + value.Type);
                            }
                        }
                    }
                    return sb.ToString();
                }
                else if (destinationType == typeof(string) && _value is VALUE)
                {
                    // Title, if any, then type and endian, e.g. "Temp Float Little" or "Int16
                    // Big".
                    VALUE value = (VALUE)_value;
                    var sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(value.Title))
                    {
                        sb.Append(value.Title + " ");
                    }

                    sb.Append(value.Type + " " + value.Endian);
                    return sb.ToString();
                }
                else if (destinationType == typeof(string) && _value is TIME)
                {
                    // Same number-plus-unit text as the script's wait line, e.g. "500MS".
                    TIME time = (TIME)_value;
                    return time.Value.ToString() + time.Unit.ToString();
                }


                return base.ConvertTo(context, culture, _value, destinationType);
            }

        }
    }
}
