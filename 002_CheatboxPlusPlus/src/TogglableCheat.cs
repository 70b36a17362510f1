/*
 * Turns a MonoBehaviour's enabled flag into a cheat switch. Enabling runs OnCheatActivated and
 * disabling runs OnCheatDisabled, each wrapped so exceptions go to Cpp.HandleError. Afterwards
 * ToggleTexts[0] or ToggleTexts[1] is shown, when set.
 */
using System;
using UnityEngine;

namespace CheatboxPlusPlus
{
    internal abstract class TogglableCheat : MonoBehaviour
    {
        /// <summary>
        /// Lets a new component start switched off without running either hook. The first OnEnable
        /// sets enabled to false, which fires OnDisable, which only clears this flag.
        /// </summary>
        private bool firstDisable = true;
        internal abstract string Name { get; }
        internal virtual string ToolTip => "";
        internal virtual string[] ToggleTexts => null;

        internal abstract void OnCheatActivated();

        internal abstract void OnCheatDisabled();

        private void OnEnable()
        {
            if (firstDisable)
            {
                enabled = false;
                return;
            }

            try
            {
                OnCheatActivated();
            }
            catch (Exception e)
            {
                Cpp.HandleError(e);
            }

            if (ToggleTexts != null)
            {
                Cpp.SetMessage(ToggleTexts[0]);
            }
        }

        private void OnDisable()
        {
            if (firstDisable)
            {
                firstDisable = false;
                return;
            }

            try
            {
                OnCheatDisabled();
            }
            catch (Exception e)
            {
                Cpp.HandleError(e);
            }

            if (ToggleTexts != null)
            {
                Cpp.SetMessage(ToggleTexts[1]);
            }
        }

        internal virtual void ShowSwitch()
        {
            if (Show.Switch(Name, enabled, ToolTip))
            {
                // Flipping enabled makes Unity call OnEnable or OnDisable in turn.
                enabled = !enabled;
            }
        }
    }
}
