using System;
using System.Windows.Forms;

namespace ContManager
{
    /// <summary>
    /// Используется для потокобезопасного обновления сообщений о состоянии программы
    /// </summary>
    class StateInfo
    {
        // У потоков обмена один указатель на объект StateInfo, поэтому никаких блокировок
        // от повторного входа не делаем.
        Label _state;

        public StateInfo(Label state)
        {
            _state = state;
        }

        private static StateInfo _staticStateInfo;

        /// <summary>
        /// setup I/O state
        /// </summary>
        /// <param name="state">I/O state string</param>
        public static void Install(Label state)
        {
         _staticStateInfo = new StateInfo(state);
        }

        public static StateInfo Static
        {
            get 
            {
                return _staticStateInfo;
            }
        }

        public delegate void DelegateStringPass(string message);

        public void SetState(string message)
        {
            if(Application.OpenForms.Count == 0)
                return;

            if(_state.InvokeRequired)
            {
              _state.Invoke(new DelegateStringPass(SetState), new Object[]{message});
              return;
            }
            
            _state.Text = message;
             
        }

       
    }
}
