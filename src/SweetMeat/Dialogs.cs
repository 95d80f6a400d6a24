/*
 * Gives static code a way to reach the dialog and gears UI. Each member passes its arguments
 * unchanged to one cached DialogsManager, and that cache is filled by a scene search the first
 * time it is needed.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SweetMeat
{
    /// <summary>
    /// Static access to the DialogsManager of the boot scene. The manager is looked up on first use and
    /// again whenever the one found has been destroyed.
    /// </summary>
    public static class Dialogs
    {
        private static DialogsManager manager;

        private static DialogsManager Manager
        {
            get
            {
                // Unity's == reports a destroyed object as null, so a manager destroyed along with
                // its scene causes a new search here. FindObjectOfType scans every loaded object,
                // which is why the result is kept in the field.
                if (manager == null)
                {
                    manager = Object.FindObjectOfType<DialogsManager>();
                }
                return manager;
            }
        }

        public static bool DialogShow
        {
            get { return Manager.DialogShow; }
        }

        public static void Show(string message, string leftButtonText, UnityAction leftButtonAction, string rightButtonText, UnityAction rightButtonAction)
        {
            Manager.Show(message, leftButtonText, leftButtonAction, rightButtonText, rightButtonAction);
        }

        public static void ShowError(string message, string buttonText, UnityAction buttonAction)
        {
            Manager.ShowError(message, buttonText, buttonAction);
        }

        public static void ShowConnectionError(string message, string buttonText, UnityAction buttonAction)
        {
            Manager.ShowConnectionError(message, buttonText, buttonAction);
        }

        public static void CloseDialog(float time = 0.4f)
        {
            Manager.CloseDialog(time);
        }

        public static void ShowGears(float time = 0.4f)
        {
            Manager.ShowGears(time);
        }

        public static void HideGears(float time = 0.25f)
        {
            Manager.HideGears(time);
        }
    }
}
