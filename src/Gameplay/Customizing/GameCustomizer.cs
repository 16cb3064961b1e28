/*
 * Holds an alwaysContinue flag set in the inspector and flips it when the private
 * OnAlwaysContinueClicked action is invoked. That action's handler is attached in OnEnable and
 * detached in OnDisable.
 */
using UnityEngine;
using UnityEngine.Events;
namespace BravoVio.StackEyes.Gameplay.Customizing
{
    public class GameCustomizer : MonoBehaviour{
        [SerializeField]
        private bool alwaysContinue;
        public bool AlwaysContinue
        {
            get{return alwaysContinue;}
        }

        private UnityAction OnAlwaysContinueClicked;

        private void Start() {
            
        }
        private void OnEnable() {
            OnAlwaysContinueClicked += ProcessAlwaysContinueClicked;
        }

        private void OnDisable() {
            OnAlwaysContinueClicked -= ProcessAlwaysContinueClicked;
        }
        private void ProcessAlwaysContinueClicked() {
            alwaysContinue = !alwaysContinue;
        }
    }
}
