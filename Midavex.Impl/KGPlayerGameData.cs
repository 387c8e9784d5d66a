namespace Midavex.Impl

{
    /// <summary>
    /// 플레이어 게임 데이터 
    /// </summary>
    public class KGPlayerGameData
    {
        private static int _level = 0;
        private static int _grade = 0;
        private static string _cohort1 = "";
        private static string _cohort2 = "";
        private static string _cohort3 = "";
        private static string _cohort4 = "";
        private static string _cohort5 = "";

        /// <summary>
        /// 플레이어 레벨
        /// </summary>
        public static int level { get { return _level; } set { _level = value; } }
        /// <summary>
        /// 플레이어 길드 계급
        /// </summary>
        public static int grade { get { return _grade; } set { _grade = value; } }
        /// <summary>
        /// 플레이어 코호트 1
        /// </summary>
        public static string cohort1 { get { return _cohort1; } set { _cohort1 = value; } }
        /// <summary>
        /// 플레이어 코호트 2
        /// </summary>
        public static string cohort2 { get { return _cohort2; } set { _cohort2 = value; } }
        /// <summary>
        /// 플레이어 코호트 3
        /// </summary>
        public static string cohort3 { get { return _cohort3; } set { _cohort3 = value; } }
        /// <summary>
        /// 플레이어 코호트 4
        /// </summary>
        public static string cohort4 { get { return _cohort4; } set { _cohort4 = value; } }
        /// <summary>
        /// 플레이어 코호트 5
        /// </summary>
        public static string cohort5 { get { return _cohort5; } set { _cohort5 = value; } }
        
    }

}
