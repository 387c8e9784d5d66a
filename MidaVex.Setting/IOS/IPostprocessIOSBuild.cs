namespace MidaVex.Setting.IOS
{
    /// <summary>
    /// IOS 빌드를 끝냈을 때 필요한 작업을 수행하기 위한 인터페이스
    /// </summary>
    internal interface IPostprocessIOSBuild
    {
        /// <summary>
        /// 빌드가 끝났을 때 수행할 라이프 사이클
        /// </summary>
        void OnIOSPostProcess();
    }
} // MidaVex.Setting.IOS
