/*
 * Runs an external program to completion and keeps its exit code and, if asked, its standard
 * output and error. The caller builds an instance, optionally sets raw arguments, then calls Run.
 * Run blocks until the program exits and fills the three result properties.
 */
namespace PublicDomain
{
   public delegate void CallbackNoArgs();
   public delegate void CallbackWithInt(int i);
   public delegate void CallbackWithString(string str);
   public delegate void CallbackWithRock(object rock);

   /// <summary>
   /// Runs a program to its end and keeps what it wrote.
   /// </summary>
   public class IronProcess
   {
      private readonly string mFileName;
      private readonly bool mCaptureOutput;
      private string mArguments = string.Empty;

      /// <param name="fileName">The program to run.</param>
      /// <param name="captureOutput">Keep the program's standard output and error (and show no window).</param>
      public IronProcess(string fileName, bool captureOutput)
      {
         // An empty name is rejected with the same exception as null.
         if (string.IsNullOrEmpty(fileName)) throw new System.ArgumentNullException(nameof(fileName));
         mFileName = fileName;
         mCaptureOutput = captureOutput;
      }

      public int ExitCode { get; private set; }
      public string StandardOutput { get; private set; } = string.Empty;
      public string StandardError { get; private set; } = string.Empty;

      /// <summary>
      /// The command line after the program name, passed as it is.
      /// </summary>
      public void SetArgumentsRaw(string arguments)
      {
         // Null becomes empty text, so Run always passes a string.
         mArguments = arguments ?? string.Empty;
      }

      /// <summary>
      /// Starts the program and waits for it to exit.
      /// </summary>
      public void Run()
      {
         // Shell execution is turned off because redirecting the streams requires it.
         var startInfo = new System.Diagnostics.ProcessStartInfo(mFileName, mArguments)
         {
            UseShellExecute = false,
            CreateNoWindow = mCaptureOutput,
            RedirectStandardOutput = mCaptureOutput,
            RedirectStandardError = mCaptureOutput,
         };
         using (var process = System.Diagnostics.Process.Start(startInfo))
         {
            if (mCaptureOutput)
            {
               // Standard error is drained in the background while standard output is read here.
               // This way neither pipe can fill and leave the child blocked waiting for the other
               // read.
               var error = process.StandardError.ReadToEndAsync();
               StandardOutput = process.StandardOutput.ReadToEnd();
               StandardError = error.Result;
            }
            // ExitCode is read only after the child has exited.
            process.WaitForExit();
            ExitCode = process.ExitCode;
         }
      }
   }
}
