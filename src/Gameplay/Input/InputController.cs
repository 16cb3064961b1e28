/*
 * Turns UI pointer down and up events on this object into press events and a pressed flag. A
 * four-state machine accepts a press only from Idle and a release only while pressing. A coroutine
 * moves each transitional state to its settled state one frame later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Input
{
    public class InputController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private StateEnum state;

        public UnityAction OnPressedDown;
        public UnityAction OnPressedUp;

        /// <summary>
        /// True only from the frame after a press, since PressStarted does not count as pressed.
        /// </summary>
        public bool IsPressed => state == StateEnum.Pressed;

        public void OnPointerDown(PointerEventData eventData)
        {
            // A press that arrives while a release is still settling in PressEnded is ignored.
            if (state == StateEnum.Idle)
            {
                state = StateEnum.PressStarted;
                StartCoroutine(SwitchPhase(StateEnum.PressStarted, StateEnum.Pressed));

                OnPressedDown?.Invoke();
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (state == StateEnum.Pressed || state == StateEnum.PressStarted)
            {
                state = StateEnum.PressEnded;
                StartCoroutine(SwitchPhase(StateEnum.PressEnded, StateEnum.Idle));

                OnPressedUp?.Invoke();
            }
        }

        private IEnumerator SwitchPhase(StateEnum from, StateEnum to)
        {
            yield return null;

            // If another transition happened during the one-frame wait, the state is kept. For
            // example, a release during PressStarted keeps PressEnded instead of being overwritten
            // with Pressed.
            if (state == from)
            {
                state = to;
            }
        }

        private enum StateEnum
        {
            Idle,

            PressStarted,

            PressEnded,

            Pressed
        }
    }
}
