/*
 * Generic envelope for a web API reply: a success flag, a payload of type T, a message and an
 * error code, each a plain field-backed property.
 */
namespace Com.Valrara.Common.Entity
{
    public class WebApiResponeEntity<T>
    {
        private bool _state;

        public bool state
        {
            get { return _state; }
            set { _state = value; }
        }

        private T _data;

        public T data
        {
            get { return _data; }
            set { _data = value; }
        }

        private string _message;

        public string message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Stays 0 unless assigned, just as state stays false and data stays default(T).
        /// </summary>
        private int _errorCode;

        public int errorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

    }
}
