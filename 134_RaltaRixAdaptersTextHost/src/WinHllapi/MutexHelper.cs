/*
 * Creates and releases a named system mutex, always doing the work on the thread behind the
 * adapter's invoke control when one is available. Both public methods check InvokeRequired and,
 * from any other thread, call themselves again through Control.Invoke, so that creation and
 * release happen on one thread. The constructor creates the mutex at once, and ReleaseMutex
 * releases it only if creation granted ownership, then drops the reference.
 */
using System.Threading;
using System.Windows.Forms;

using RaltaRix.Adapters.Text;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    /// <summary>
    /// Provides wrapper services for the manipulation of System.Threading.Mutex.
    /// </summary>
    /// <remarks>
    /// Similiar to the Marshal class, this class aims to protect proper cross-thread Mutex creation and destruction within the host adapter.
    /// We need to maintain a consistent thread approach and therefore wrap access to Mutex now - as is done with Marshal.
    /// </remarks>
    public class MutexHelper
    {

        #region Delegates

        /// <summary>
        /// Matches the CreateMutex signature so that method can be passed to Control.Invoke.
        /// </summary>
        public delegate bool CreateMutexDelegate(string name);

        public delegate void ReleaseMutexDelegate();

        #endregion

        #region Fields

        /// <summary>
        /// The mutex used for inter-process thread synchronization.
        /// </summary>
        private Mutex mMutex;

        /// <summary>
        /// A reference to the TextAdapter (UI) thread
        /// </summary>
        private readonly ITextAdapter mTextAdapter;

        /// <summary>
        /// A reference to the mutexName.
        /// </summary>
        private string mMutexName;

        /// <summary>
        /// True if the calling thread was granted initial ownership of the mutex.
        /// </summary>
        private bool mOwnsMutex;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor for the MutexHelper class.
        /// </summary>
        /// <param name="name">The name of the Mutex.</param>
        /// <param name="adapter">The TextAdapter implementation (UI thread)</param>
        public MutexHelper(string name, ITextAdapter adapter)
        {
            mTextAdapter = adapter;
            // mTextAdapter must be assigned before this call, because CreateMutex reads its
            // InvokeControl.
            CreateMutex(name);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a mutex of a particular name if one does not already exist.
        /// </summary>
        /// <param name="name">The name of the mutex to create.</param>
        /// <returns>True if a new mutex was created.</returns>
        public bool CreateMutex(string name)
        {
            mMutexName = name;
            bool createdNew;
            // use invokeRequired to identify the thread that we need to use to
            // create the mutex on...
            if (mTextAdapter.InvokeControl != null &&
      mTextAdapter.InvokeControl.InvokeRequired)
            {
                // Invoke blocks until the re-entered CreateMutex has run on the control's thread
                // and taken the else branch, which sets the fields; its boxed bool result is
                // unboxed here.
                createdNew =
        (bool)
        mTextAdapter.InvokeControl.Invoke(new CreateMutexDelegate(CreateMutex),
        new object[] { name });
            }
            else
            {
                // Initial ownership is requested, but it is granted only when the mutex is newly
                // created; if the name already exists, createdNew is false and this thread does
                // not own it.
                mMutex = new Mutex(true, name, out createdNew);
                mOwnsMutex = createdNew;
                Diagnostic.TraceInfo(TraceCategory.TEXT, "WinHllapiRemoting Mutex created");
            }
            return createdNew;
        }

        /// <summary>
        /// Releases the created mutex.
        /// </summary>
        public void ReleaseMutex()
        {
            if (mMutex != null)
            {
                if (mTextAdapter.InvokeControl != null &&
        mTextAdapter.InvokeControl.InvokeRequired)
                {
                    mTextAdapter.InvokeControl.Invoke(new ReleaseMutexDelegate(ReleaseMutex), new object[0]);
                }
                else
                {
                    // Release runs only when ownership was granted, since Mutex.ReleaseMutex
                    // throws when the calling thread does not own the mutex.
                    if (mOwnsMutex)
                    {
                        mMutex.ReleaseMutex();
                        mOwnsMutex = false;
                    }
                    // With the reference cleared, later calls skip everything.
                    mMutex = null;
                }
            }
        }

        public override string ToString()
        {
            // Falls back to the default text while no name has been set.
            return mMutexName ?? base.ToString();
        }

        #endregion

    }
}
