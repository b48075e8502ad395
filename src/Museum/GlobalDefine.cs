using UnityEngine;

namespace Museum
{
    /// <summary>
    /// 场景类型
    /// </summary>
    public enum SceneType
    {
        /// <summary>
        /// Members take values by position, so inserting one shifts every later value.
        /// </summary>
        None,
        Logo,           //LOGO 需要进入网页
        Login,          //登录 需要输入 门票账号
        Museum_Hall,    //中间大厅 需要 加载 命牌在哪里 作品 在哪里调用
        Museum_Davinci, //达芬奇的馆里
        Museum_Picasso, //毕加索
        Museum_Monet,   //莫奈
        Museum_Vangogh, //梵高
        Museum_Vermeer, //维米尔
        Museum_Parpercut, //民间剪纸
        Museum_Porcelainbluewhite, //青花瓷
    }

    /// <summary>
    /// Current connection kind; NoNet is the zero default.
    /// </summary>
    public enum NetState
    {
        NoNet,  //没有网
        Wifi,   //WiFi
        PhoneData// 手机流量
    }

    /// <summary>
    /// Codes are grouped by thousands: 1xxx system, 2xxx local, 3xxx network. Unnumbered members
    /// count up from their block base, so Net_LoadBoothConfig is 3003. Inserting a member shifts
    /// the later codes in its block.
    /// </summary>
    public enum ErrorCode
    {
        None = 0, // 没有错误

        //== 区分大类 【1000开始】 ===========================================
        Sys_ = 1001, // 其他系统问题
        Sys_ABAnaly_NamePlate, // 反序列化名牌 错误
        Sys_ABAnaly_Pic, // 反序列化挂图 错误
        Sys_ABAnaly_Voice, // 反序列化语音介绍 错误
        //== 区分大类 【2000开始】 ===========================================
        Local_ = 2001,				// 其他本地问题
        Local_LoadAssets,			// 【本地】读取资源问题
        Local_SaveAssets,			// 【本地】保存资源问题
        //== 区分大类 【3000开始】 ===========================================
        Net_ = 3001,				// 【网络】其他问题
        Net_TimeOut_CheckTicket,	// 【网络】验证门票失败
        Net_LoadBoothConfig,		// 【网络】加载展厅配置
        Net_LoadAsset_Network,      // 【网络】加载资源      【读取网络是否成功】
        Net_LoadAsset_Http,         // 【网络】加载资源      【HTTP访问】
        Net_LoadAsset,              // 【网络】加载资源      【具体内容】
        Net_Active_Analy,			// 【网络】激活解析
        Net_LoadHallConfig,			// 【网络】加载大厅配置
        Net_AnalyHallConfig,		// 【网络】解析大厅配置
    }

    /// <summary>
    /// 激活完成后执行的方法
    /// </summary>
    public delegate void FinishActiveEvent();
}
