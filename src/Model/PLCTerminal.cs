namespace Form.Model
{
    /// <summary>
    /// 电气回路下属性信息
    /// S7模块
    /// </summary>
    public class PLCTerminal
    {
        /// <summary>
        /// 功能定义属性 用于区分PLC DI DO AI AO
        /// </summary>
        public string DeviceIdentifier { get; set; }
        /// <summary>
        /// 文本框名称
        /// </summary>
        public string TerminalCode { get; set; }
        /// <summary>
        /// 插头位置
        /// </summary>
        public string PlugCode { get; set; }
        /// <summary>
        /// 端子描述
        /// </summary>
        public string TerminalDescrible { get; set; }
        /// <summary>
        /// 通道功能定义
        /// ChannelCode必须存在且有四个value值,分别是AI AO DI DO
        /// </summary>
        public string ChannelCode { get; set; }
        /// <summary>
        ///  显示通道值 Channel string 用于插入模块电气回路中的自定义寻找电气回路
        ///  配置通道
        /// </summary>
        public string PLCDeviceIndex { get; set; }
    }
}
