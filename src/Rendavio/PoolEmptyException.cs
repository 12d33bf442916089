/*
 * Unity exception that carries only the message passed to its constructor.
 */
using UnityEngine;

namespace Rendavio
{
    public class PoolEmptyException : UnityException
    {
        public PoolEmptyException(string message) : base(message)
        {
        }
    }
}
