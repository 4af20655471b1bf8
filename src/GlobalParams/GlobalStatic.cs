using M_Model;

namespace GlobalParams
{
    /// <summary>
    /// 识钞设置
    /// </summary>
    public class GlobalStatic
    {
        /// <summary>
        /// A single shared instance read and written by the recognizers, the example program and
        /// the tests. This is why the tests run one at a time.
        /// </summary>
        public static GlobalStatic Ins { get; } = new GlobalStatic();

        public M_RecoginzeMoneyType CurrentMoneyRec { get; set; }

        /// <summary>
        /// ERP程序路径，文件名即进程名
        /// </summary>
        public string LocationPosFilePath { get; set; } = "";

        /// <summary>
        /// Per the tests, when true the hook gets only "pid|LocationType". When false it gets
        /// "pid|LocationType|left|top|right|bottom".
        /// </summary>
        public bool LocationDebug { get; set; }

        /// <summary>
        /// Passed as text into the hook arguments, for example "2".
        /// </summary>
        public string LocationType { get; set; } = "0";

        public int LocationLeft { get; set; }

        public int LocationTop { get; set; }

        public int LocationRight { get; set; }

        public int LocationBottom { get; set; }

        /// <summary>
        /// OCR读取间隔，毫秒
        /// </summary>
        public int OCRMillSecond { get; set; } = 100;

        /// <summary>
        /// 客显串口，多个以;分隔
        /// </summary>
        public string LedSerialPortMoney { get; set; } = "/dev/ttyS0";

        /// <summary>
        /// 客显金额命令：ESC Q A 金额 CR，金额在分组money中
        /// </summary>
        public string LedSerialPortMoneyReg { get; set; } = @"\x1BQA(?<money>[0-9.]+)\r";
    }
}
