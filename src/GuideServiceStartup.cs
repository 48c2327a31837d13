/*
 * Exposes the guide as an IGuideService by wrapping one UserGuideService and adding a string-keyed
 * cache that steps use to pass data to each other. Start runs the registered init action on the
 * calling thread and then shows the guide on the UI dispatcher. Next advances a step and, when the
 * service reports the guide is over, calls Close. Close clears the cache and finishes the guide.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using MovieMaker.Controls;
using MovieMaker.DependencyInjection;
using MovieMaker.GuideService.Controls;
using MovieMaker.GuideService.Interfaces;

namespace MovieMaker.GuideService
{
    public class GuideServiceStartup : IGuideService
    {
        private GuideContainer _guideViewControl;

        /// <summary>
        /// Only one init action is kept; each AddInitAction call replaces the previous one.
        /// </summary>
        private Action _funBeforeRun;

        private UserGuideService _userGuideService;

        /// <summary>
        /// 获取当前引导步骤，
        /// </summary>
        public int CurrentGuidStep => _userGuideService.CurrentGuidStep;

        /// <summary>
        /// Lives across steps and is emptied only by Close, including the Close triggered when Next
        /// runs past the last step.
        /// </summary>
        private Dictionary<string, object> _dicCacheData = new Dictionary<string, object>();

        public GuideServiceStartup()
        {
            _userGuideService = new UserGuideService();
        }

        /// <summary>
        /// 添加引导初始化方法
        /// </summary>
        /// <param name="fun"></param>
        public void AddInitAction(Action fun)
        {
            _funBeforeRun = fun;
        }

        /// <summary>
        /// 检查是否需要展示引导页面
        /// </summary>
        /// <returns></returns>
        public bool CheckIsGuide()
        {
            return _userGuideService.CheckIsGuide();
        }

        /// <summary>
        /// 开始播放引导动画
        /// </summary>
        public void Start()
        {
            // Runs on the caller's thread before the dispatcher call, so anything it registers
            // exists before the first step is chosen.
            _funBeforeRun?.Invoke();
            // Invoke blocks until Show has finished on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _userGuideService.Show();
            });
        }

        /// <summary>
        /// 重启播放引导
        /// 
        /// </summary>
        public void ReStart()
        {
            // Behaves exactly like Start; the cache is not cleared here.
            Start();
        }

        /// <summary>
        /// 是否显示引导页面
        /// </summary>
        /// <returns></returns>
        public bool IsShowGuide()
        {
            return _userGuideService.IsShowGuide();
        }

        /// <summary>
        /// 跳转到下一个引导页
        /// </summary>
        public void Next()
        {
            // True means the guide was not showing or has just run out of steps. In that case
            // Finish has already run inside Next and runs once more through Close.
            if (_userGuideService.Next())
            {
                Close();
            }
        }

        /// <summary>
        /// 关闭引导页面
        /// </summary>
        public void Close()
        {
            _dicCacheData.Clear(); //清空步骤数据
            _userGuideService.Finish();
        }

        /// <summary>
        /// 添加保存数据后续步骤使用
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        public void SetCache(string key, object data)
        {
            // Overwrites any earlier value under the same key; a null key makes Dictionary throw.
            _dicCacheData[key] = data;
        }

        /// <summary>
        /// 获取从缓存中获取数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public object GetCache(string key)
        {
            // A missing key and a stored null both come back as null.
            if (_dicCacheData.ContainsKey(key))
            {
                return _dicCacheData[key];
            }

            return null;
        }
    }
}
