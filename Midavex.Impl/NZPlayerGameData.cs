/*
 * Holds the player's level, grade and five cohort strings in static fields. They are exposed
 * through plain get/set properties that do no validation. Because the fields are static, every
 * caller in the process shares one copy, and values persist until something overwrites them. All
 * five cohort properties carry the same ResponseId tag.
 */
namespace Midavex.Impl
{
    public class NZPlayerGameData
    {
        public static int level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
            }
        }

        public static int grade
        {
            get
            {
                return _grade;
            }
            set
            {
                _grade = value;
            }
        }

        /// <summary>
        /// This tag and the tags on the four cohort properties below are identical, so the
        /// attribute alone does not tell the five slots apart.
        /// </summary>
        [ResponseId("cohort")]
        public static string cohort1
        {
            get
            {
                return _cohort1;
            }
            set
            {
                _cohort1 = value;
            }
        }

        [ResponseId("cohort")]
        public static string cohort2
        {
            get
            {
                return _cohort2;
            }
            set
            {
                _cohort2 = value;
            }
        }

        [ResponseId("cohort")]
        public static string cohort3
        {
            get
            {
                return _cohort3;
            }
            set
            {
                _cohort3 = value;
            }
        }

        [ResponseId("cohort")]
        public static string cohort4
        {
            get
            {
                return _cohort4;
            }
            set
            {
                _cohort4 = value;
            }
        }

        [ResponseId("cohort")]
        public static string cohort5
        {
            get
            {
                return _cohort5;
            }
            set
            {
                _cohort5 = value;
            }
        }

        /// <summary>
        /// Level and grade start at 0, and the cohorts start as empty strings rather than null. A
        /// getter returns null only after a setter has stored null.
        /// </summary>
        private static int _level = 0;
        private static int _grade = 0;
        private static string _cohort1 = "";
        private static string _cohort2 = "";
        private static string _cohort3 = "";
        private static string _cohort4 = "";
        private static string _cohort5 = "";
    }
}
