namespace M_Model
{
    /// <summary>
    /// 识钞方式
    /// </summary>
    public enum M_RecoginzeMoneyType
    {
        定位挂钩,
        GS60可钞识别
    }
}
