/*
 * Provides StartUI, an immediate-mode GUI panel that lists the current infodesk notices in a
 * scrolling label and, when OK is pressed, runs its callback and destroys its own GameObject.
 */
using UnityEngine;
using Midavex.Base;
using System;

namespace Midavex.Impl.Unity
{
    public class KGApplication
	{
		public class StartUI : MonoBehaviour
		{
			public Action callback {
				get;
				set;
			}

			private Vector2 scroll
			{
				get;
				set;
			}
			void OnGUI()
			{
				GUI.Box(new Rect(10, 100, Screen.width-20, Screen.height-200), "");
				GUILayout.BeginArea(new Rect(20, 120, Screen.width-40, Screen.height-240 ) );

				string strBuf = "";
				
				foreach(var notice in NZInfodesk.currentInfodesk.notices)
				{
					strBuf += notice.message + "\r\n" + notice.link + "\r\n\r\n";
				}

				this.scroll = GUILayout.BeginScrollView(this.scroll, GUILayout.MaxHeight(Screen.height-300));
				GUILayout.Label(strBuf);
				GUILayout.EndScrollView();

				GUILayout.FlexibleSpace();

				if (GUILayout.Button("OK"))
				{
					// callback must be set before the button is pressed; a null callback throws
					// here and the object is not destroyed.
					this.callback();
					Destroy( this.gameObject );
				}

				GUILayout.EndArea();
			}
		}
	}
}
