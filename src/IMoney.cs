namespace RecognizeMoney
{
    /// <summary>
    /// 识钞器：识别到金额时触发 RecognizeEvent
    /// </summary>
    public interface IMoney
    {
        event RecognizeHandle RecognizeEvent;

        void StartService();

        void StopService();
    }

    /// <summary>
    /// sender is the recognizer that raised the amount.
    /// </summary>
    public delegate void RecognizeHandle(decimal money, IMoney sender);

    /// <summary>
    /// Carries the raw port text, unlike OnWriteSerialPortHandle, which carries an amount parsed as
    /// double.
    /// </summary>
    public delegate void OnWriteSerialPortHandleOCX(string portName, string data);

    public delegate void OnWriteSerialPortHandle(string portName, double money);
}
