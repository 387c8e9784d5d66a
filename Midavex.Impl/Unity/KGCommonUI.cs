/*
 * Builds prefab-based message boxes and can stop editor play mode through reflection. Each Show
 * method queues its work on the main thread through KGAsyncManager, loads a named prefab from
 * Resources and instantiates it. It then adds a KGMessageBoxUI, wires the buttons under the
 * prefab's "Layer" child to OnConfirm or OnCancel, fills in texts and font sizes, and stores a
 * wrapper callback. A click calls the wrapper and then destroys the whole instantiated object, so
 * each box reports once and disappears.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl.Internal;
using Midavex.Impl.Obnenix;


namespace Midavex.Impl.Unity
{
	/// <summary>
	/// Component added to a message box at runtime; each handler reports the choice and then
	/// destroys the box's GameObject, so callback has to be set before any button can be clicked.
	/// </summary>
	public class KGMessageBoxUI : MonoBehaviour
	{
		public Action<bool> callback;
		public void OnConfirm() {
			callback(true);
			GameObject.Destroy(this.gameObject);
		}

		public void OnCancel() {
			callback(false);
			GameObject.Destroy(this.gameObject);
		}
	}

	public class KGCommonUI
	{
		public static void ShowMessageBoxWithOneButton(string message, string closeTitle, int closeFontSize, Action callback) {
			// Unity objects may only be created on the main thread, so the whole build is queued;
			// the method returns before the box exists.
			KGAsyncManager.instance.QueueOnMainThread(()=>{
				GameObject prefab = Resources.Load<GameObject>("KGMessageBoxWithOneButtonUI");
				GameObject go = (GameObject)GameObject.Instantiate (prefab);

				var messageBoxUI = go.transform.gameObject.AddComponent<KGMessageBoxUI>();

				// Only the close button is wired, and it goes to OnConfirm; the wrapper below
				// drops the true flag it passes.
				messageBoxUI.transform.Find("Layer").Find("CloseButton").GetComponent<Button>().onClick.AddListener(messageBoxUI.OnConfirm);
				messageBoxUI.transform.Find("Layer").Find("Contents").GetComponent<Text>().text = message;
				messageBoxUI.transform.Find("Layer").Find("CloseButton").Find("Text").GetComponent<Text>().text = closeTitle;
				messageBoxUI.transform.Find("Layer").Find("CloseButton").Find("Text").GetComponent<Text>().fontSize = closeFontSize;

				// The wrapper tolerates a null caller callback, and it is set in the same queued
				// action as the listeners, so no click can run before it exists.
				messageBoxUI.callback = (confirm) => {if(callback != null) callback.Invoke();};
			});
		}

		public static void ShowMessageBoxWithTwoButton(string message, string confirmTitle, int confirmFontSize, string cancelTitle, int cancelFontSize, Action<bool> callback) {
			KGAsyncManager.instance.QueueOnMainThread(()=>{
				GameObject prefab = Resources.Load<GameObject>("KGMessageBoxWithTwoButtonUI");
				GameObject go = (GameObject)GameObject.Instantiate (prefab);

				var messageBoxUI = go.transform.gameObject.AddComponent<KGMessageBoxUI>();

				messageBoxUI.transform.Find("Layer").Find("CancelButton").GetComponent<Button>().onClick.AddListener(messageBoxUI.OnCancel);
				messageBoxUI.transform.Find("Layer").Find("ConfirmButton").GetComponent<Button>().onClick.AddListener(messageBoxUI.OnConfirm);
				messageBoxUI.transform.Find("Layer").Find("Contents").GetComponent<Text>().text = message;
				messageBoxUI.transform.Find("Layer").Find("ConfirmButton").Find("Text").GetComponent<Text>().text = confirmTitle;
				messageBoxUI.transform.Find("Layer").Find("ConfirmButton").Find("Text").GetComponent<Text>().fontSize = confirmFontSize;
				messageBoxUI.transform.Find("Layer").Find("CancelButton").Find("Text").GetComponent<Text>().text = cancelTitle;
				messageBoxUI.transform.Find("Layer").Find("CancelButton").Find("Text").GetComponent<Text>().fontSize = cancelFontSize;

				// Confirm passes true and Cancel passes false straight through to the caller.
				messageBoxUI.callback = (confirm) => {if(callback != null) callback.Invoke(confirm);};
			});
		}

		/// <summary>
		/// Searches each loaded assembly for the editor's EditorApplication type and sets its
		/// static isPlaying property to false, leaving play mode; when no loaded assembly defines
		/// that type, the loop finds nothing and the method does nothing.
		/// </summary>
		public static void StopUnityEditor() {
			Type assemblyType = null;
			foreach(var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				assemblyType = assembly.GetType("UnityEditor.EditorApplication");
				if(assemblyType != null) {
					PropertyInfo info = assemblyType.GetProperty("isPlaying", BindingFlags.Static|BindingFlags.Public);
					info.SetValue(null, false, null);
					break;
				}
			}
		}
	}
}
