using System;
using OpenCvSharp;
using Sense.Algorithm.Comm;

namespace Sense.Algorithm.SolidWelding
{
    /// <summary>
    ///  用于检测结束后的回调 调用检测结果处理类函数
    /// </summary>
    ///<Param Type = "ICmd" Name="cmd"> ICmd 指针</Param>
    public delegate void CmdDoneHandler(ICmd cmd);

    //检测结果回调
    /// <summary>
    /// 单图检测结果的回调
    /// </summary>
    /// <param name="bigIndex">大图序号</param>
    /// <param name="posIndex">子图序号</param>
    /// <param name="title">子图标题</param>
    /// <param name="result">检查结果</param>
    public delegate void PosImageProcDoneHandler(int bigIndex, int posIndex, string title, BigResult result);
    //读取共享内存图像
    /// <summary>
    /// Obsolete 不再使用
    /// </summary>
    /// <param name="cmd"></param>
    public delegate void ReadShmImgHandler(ICmd cmd);

    /// <summary>
    ///  消息线程处理中的回调
    /// </summary>
    /// <param name="smalls"></param>
    public delegate void SmallMapDoneHandler(SmallInfoMap smalls);
}
