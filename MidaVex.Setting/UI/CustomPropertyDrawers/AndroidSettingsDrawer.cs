/*
 * Draws the Android settings in the inspector as a foldout holding two fields, usePush and
 * disableAutoGenerate, each shown with Unity's default PropertyField.
 */
using static MidaVex.Core.Unity.Configuration;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEditor.UIElements;

namespace MidaVex.Setting.UI.CustomPropertyDrawers
{
    [CustomPropertyDrawer(typeof(AndroidSettings))]
    internal class AndroidSettingsDrawer : PropertyDrawer
    {
        /// <summary>
        /// Both fields are set by FindSerializedProperties at the start of each CreatePropertyGUI
        /// call, so they refer to the property most recently drawn.
        /// </summary>
        SerializedProperty propertyUsePush;
        SerializedProperty propertyDisableAutoGenrate;

        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            FindSerializedProperties(property);

            // The viewDataKey comes from the display name so the foldout's open or closed state
            // persists, and properties with the same display name share that state.
            var container = new Foldout()
            {
                text = property.displayName,
                viewDataKey = property.displayName + "_View"
            };

            var usePushViewer = new PropertyField(propertyUsePush);
            var disableAutoGenrateViewer = new PropertyField(propertyDisableAutoGenrate);

            container.Add(usePushViewer);
            container.Add(disableAutoGenrateViewer);

            return container;
        }

        private void FindSerializedProperties(SerializedProperty property)
        {
            propertyUsePush = property.FindPropertyRelative("usePush");
            // The relative names must match the serialized field names, and FindPropertyRelative
            // returns null for a name with no match.
            propertyDisableAutoGenrate = property.FindPropertyRelative("disableAutoGenerate");
        }
    }
}
