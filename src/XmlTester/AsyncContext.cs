/*
 * Holds flags shared between an asynchronous operation and the code that controls it, each read
 * and written under one private lock so threads see current values. Cancellation is one-way:
 * Cancel sets IsCancelling and nothing here resets it.
 */
namespace XmlTester
{
    public class AsyncContext
    {
        private readonly object _sync = new object();

        private bool _isCancelling = false;

        private bool isResource = false;

        private bool isXsdValidation = false;

        public bool IsCancelling
        {
            get { lock (_sync) return this._isCancelling; }
        }

        public void Cancel()
        {
            lock (_sync)
            {
                this._isCancelling = true;
            }
        }

        public bool IsResource
        {
            get { lock (_sync) return this.isResource; }
            set { lock (_sync) this.isResource = value; }
        }

        public bool IsXsdValidation
        {
            get { lock (_sync) return this.isXsdValidation; }
            set { lock (_sync) this.isXsdValidation = value; }
        }
    }
}
