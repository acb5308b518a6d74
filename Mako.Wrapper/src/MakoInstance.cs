/*
 * Holds the process-wide session with the native library. The first access to Instance creates the
 * object, whose constructor calls fnInitialize and throws if it fails. Open and Modify turn
 * non-zero native result codes into MakoDllException, and Open also rejects a zero handle.
 * Shutdown runs fnShutdown at most once, from either Dispose or the finalizer, guarded by
 * isInitialized.
 */
using System;

namespace Mako.Wrapper
{
    public class MakoInstance : IMakoInstance
    {
        /// <summary>
        /// Stays null until a construction succeeds. If the constructor throws, the assignment
        /// never happens and the next access tries again.
        /// </summary>
        private static MakoInstance instance = null;
        private static readonly object creationLock = new object();

        /// <summary>
        /// Set only when fnInitialize reports success and cleared before fnShutdown, so a repeated
        /// Dispose or a later finalizer does not shut down twice.
        /// </summary>
        private bool isInitialized = false;

        private MakoInstance()
        {
            Initialize();
        }

        /// <summary>
        /// Access the singleton instance of the Mako DLL
        /// </summary>
        public static MakoInstance Instance
        {
            get
            {
                lock (creationLock)
                {
                    // The lock ensures that concurrent first accesses create only one object.
                    return instance ?? (instance = new MakoInstance());
                }
            }
        }

        public IMakoAssembly Open(string assemblyFile, FileFormat fileFormat)
        {
            var handle = IntPtr.Zero;

            var openResult = MakoDll.fnOpenAssemblyWithFormat(assemblyFile, fileFormat, ref handle);

            // Both checks are needed because a zero result with no handle written still counts as
            // failure. For example, result 0 with handle IntPtr.Zero throws with code 0.
            if (openResult != 0 || handle == IntPtr.Zero)
            {
                throw new MakoDllException("Failed to open assembly.", openResult);
            }

            return new MakoAssembly(handle);
        }

        public void Modify(FileFormat inputFileFormat, FileFormat outputFileFormat, ModificationOptions options) {
            // A non-zero native return code is raised as an exception, so callers never miss a failed modification.
            var modifyResult = MakoDll.fnModifyJobStream(inputFileFormat, outputFileFormat, options);

            if (modifyResult != 0)
            {
                throw new MakoDllException("Failed to modify job stream.", modifyResult);
            }
        }

        public void Dispose()
        {
            Shutdown();

            // suppress the finalizer
            GC.SuppressFinalize(this);
        }

        private void Initialize()
        {
            try
            {
                // Exceptions other than DllNotFoundException, such as EntryPointNotFoundException,
                // pass up uncaught and unlogged.
                isInitialized = MakoDll.fnInitialize();

                if (!isInitialized)
                {
                    var ex = new Exception("Call to fnInitialize() returned an error.");
                    Console.WriteLine(ex);
                    throw ex;
                }
            }
            catch (System.DllNotFoundException ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs only if Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~MakoInstance()
        {
            Shutdown();
        }

        private void Shutdown()
        {
            if (isInitialized)
            {
                isInitialized = false;

                MakoDll.fnShutdown();
            }
        }
    }
}
