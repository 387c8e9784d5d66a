/*
 * Lazily creates a single NZUnity that holds the SDK version string and at most one
 * NZLifecycleListener controller.
 */
using UnityEngine;



namespace Midavex.Impl.Internal
{
	public class NZUnity
	{
        private static string _sdkVersion = "3.6.3";
        public static string sdkVersion
        {
            get { return _sdkVersion; }
        }

        private static NZUnity _instance;
		public static NZUnity instance
		{
			get
			{
				if (_instance == null)
                    _instance = new NZUnity();

				return _instance;
			}
		}

		private NZLifecycleListener _controller;
		public NZLifecycleListener controller
		{
			get
			{
				CreateZinnyGameObject();

				return _controller;
			}

			set
			{
				// Once a controller is set, later assignments are ignored, so the first one stays.
				if (_controller != null)
					return;

				_controller = value;
			}
		}

		public bool CreateZinnyGameObject()
		{
            return false;
        }

        public void CreateLifecycleListener()
        {
            // Creates a listener only when none exists, so repeated calls keep the first one.
            if (_controller == null)
                _controller = new NZLifecycleListener();
        }
	}
}
