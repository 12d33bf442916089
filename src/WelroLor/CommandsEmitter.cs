/*
 * Holds one CommandsReceiver that other code registers and reads back through CommandsController;
 * it is null until registered, and registering again replaces it.
 */
using Rendavio;

namespace WelroLor
{
    public class CommandsEmitter : MonoBehaviourExtended
    {
        protected CommandsReceiver m_CommandsReceiver;

        public CommandsReceiver CommandsController
        {
            get { return m_CommandsReceiver; }
        }

        public void RegisterCommandsReceiver(CommandsReceiver commandsReceiver)
        {
            m_CommandsReceiver = commandsReceiver;
        }
    }
}
