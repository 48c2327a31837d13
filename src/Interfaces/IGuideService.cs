using System;

namespace MovieMaker.GuideService.Interfaces
{
    /// <summary>
    /// Call AddInitAction before Start; CheckIsGuide tells whether the guide was already seen.
    /// </summary>
    public interface IGuideService
    {
        /// <summary>
        /// 返回当一步骤
        /// </summary>
        int CurrentGuidStep { get; }
        
        /// <summary>
        /// 添加引导时调用的初始化函数 
        /// APP初始化全局组件注册时使用
        /// 上层程序在Start前调用
        /// </summary>
        /// <param name="fun"></param>
        void AddInitAction(Action fun);
        
        /// <summary>
        /// 检查是否执行引导启动
        /// 第一次使用时需要调用此方法判断是否需要引导
        /// </summary>
        /// <returns></returns>
        bool CheckIsGuide();

        /// <summary>
        /// 启动引导服务
        /// </summary>
        void Start();

        /// <summary>
        /// 重启引导服务
        /// 如果引导服务进程缓存中数据，需要引导服务重启是才使用
        /// </summary>
        void ReStart();
        
        /// <summary>
        /// 跳转下一个引导步骤
        /// </summary>
        void Next();
        
        /// <summary>
        /// 保存数据
        /// 用于跳转步骤时保存数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        void SetCache(string key, object data);

        /// <summary>
        /// 提取数据
        /// 用于在步骤间提取数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        object GetCache(string key);
        
        /// <summary>
        /// 关闭播放引导
        /// </summary>
        void Close();
        
        /// <summary>
        /// 引导弹窗是否弹出 
        /// </summary>
        /// <returns></returns>
        bool IsShowGuide();
    }
}
