using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// A receiver of the touches dispatched by the ControlManager: positions in pixels, time stamps
    /// in real seconds. With IgnoreUI false, touches that start on the UI are not sent.
    /// </summary>
    public interface IControllable
    {
        bool IgnoreUI { get; }

        void ResetInputs();

        void NotifyInputPressed(int inputId, Vector2 position, float timeStamp);

        void NotifyInputHeld(int inputId, Vector2 position, float timeStamp);

        void NotifyInputMoved(int inputId, Vector2 position, float timeStamp);

        void NotifyInputReleased(int inputId, Vector2 position, float timeStamp);
    }

    /// <summary>
    /// A sample of one touch: where and when it started, and when it was seen.
    /// </summary>
    public struct TapInput
    {
        public int Id;
        public Vector2 InitialPosition;
        public float InitialTimestamp;
        public float Timestamp;

        public TapInput(int id, Vector2 position, float timeStamp)
        {
            Id = id;
            InitialPosition = position;
            InitialTimestamp = timeStamp;
            Timestamp = timeStamp;
        }
    }

    /// <summary>
    /// Base of the gameplay controllers: keeps the touches in progress (m_recordedInputs, by id).
    /// </summary>
    public abstract class Controllable : IControllable
    {
        protected readonly System.Collections.Generic.Dictionary<int, TapInput> m_recordedInputs = new System.Collections.Generic.Dictionary<int, TapInput>();

        public virtual bool IgnoreUI { get { return false; } }

        public virtual void ResetInputs()
        {
            m_recordedInputs.Clear();
        }

        public virtual void NotifyInputPressed(int inputId, Vector2 position, float timeStamp)
        {
            m_recordedInputs[inputId] = new TapInput(inputId, position, timeStamp);
        }

        public virtual void NotifyInputHeld(int inputId, Vector2 position, float timeStamp)
        {
        }

        public virtual void NotifyInputMoved(int inputId, Vector2 position, float timeStamp)
        {
        }

        public virtual void NotifyInputReleased(int inputId, Vector2 position, float timeStamp)
        {
            m_recordedInputs.Remove(inputId);
        }

        /// <summary>
        /// A swipe, as a direction on the ground plane.
        /// </summary>
        public virtual void NotifySwipeInput(Vector3 worldDirection)
        {
        }

        /// <summary>
        /// Turns a screen move into a direction on the ground (y = 0) plane, as seen from the main
        /// camera: screen up is the camera's forward, screen right its right.
        /// </summary>
        protected Vector3 ConvertMove2DTo3D(Vector2 move)
        {
            Vector3 forward = Vector3.forward;
            Vector3 right = Vector3.right;

            Camera camera = Camera.main;
            if (camera != null)
            {
                forward = camera.transform.forward;
                forward.y = 0.0f;
                right = camera.transform.right;
                right.y = 0.0f;

                if (forward.sqrMagnitude < 1e-6f)
                {
                    forward = camera.transform.up;
                    forward.y = 0.0f;
                }

                forward.Normalize();
                right.Normalize();
            }

            return right * move.x + forward * move.y;
        }
    }
}
