/*
 * Runs a program's start callback inside a logging shell. Init opens the log and subscribes
 * handlers for process exit, unhandled worker exceptions and UI-thread exceptions. Then OnStart
 * runs, and any exception it throws is dumped at EMERG level. Finally PortThreadPool is disposed
 * and the process exits with code 0. The two exception handlers can be taken over by setting
 * UiExceptionRecovery and WorkerExceptionReporter before an exception occurs.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace LansaLin {
  static class LoggableProgram {
    public delegate void DelegateOnStart();
    public delegate void DelegateOnStart<T>(T argument);

    /// <summary>
    /// Return true to keep the UI running after a message-loop exception, or false to exit with
    /// code 1. Leaving it null dumps the exception and exits with code 0.
    /// </summary>
    internal static Func<Exception, bool>  UiExceptionRecovery;
    /// <summary>
    /// When set, it receives an exception from outside the message loop, and the process then exits
    /// with code 1 even if the reporter throws.
    /// </summary>
    internal static Action<Exception>      WorkerExceptionReporter;


    /// <summary>
    /// The wait value passed to D.CloseLogFile when the log is closed.
    /// </summary>
    const int MAX_LOG_CLOSE_WAIT = 1000;
    const bool DEFAULT_LOG_APPEND = false;

    public static void MainFunction(DelegateOnStart OnStart) {
      MainFunction(OnStart, D.GetDefaultLogFilename());
    }
    public static void MainFunction<T>(DelegateOnStart<T> OnStart, T argument) {
      MainFunction(OnStart, argument, D.GetDefaultLogFilename());
    }
    /// <summary>
    /// Exceptions from OnStart are logged and don't change the exit code. Environment.Exit raises
    /// ProcessExit, so OnProcessExit runs afterwards and disposes PortThreadPool a second time.
    /// That disposal must therefore tolerate being called twice.
    /// </summary>
    public static void MainFunction(DelegateOnStart OnStart, string LogFilename, bool LogAppend = DEFAULT_LOG_APPEND) {
      Init(LogFilename, LogAppend);
      try {
        OnStart();
        D.Write(D.LEVEL.NOTICE, "LoggableProgram.MainFunction is closing normally.");
      }
      catch (LansaLinException e) {
        D.Dump(D.LEVEL.EMERG, e);
      }
      catch (Exception ex) {
        D.Dump(D.LEVEL.EMERG, ex);
      }
      PortThreadPool.DisposePortThreadPool();
      D.Write(D.LEVEL.NOTICE, "===== Process has been terminated =====");
      System.Environment.Exit(0);
    } // LoggableProgram.MainFunction()
    public static void MainFunction<T>(DelegateOnStart<T> OnStart, T argument, string LogFilename, bool LogAppend = DEFAULT_LOG_APPEND) {
      Init(LogFilename, LogAppend);
      // This line is outside the try, so a null argument throws NullReferenceException here before
      // OnStart runs.
      D.Write(D.LEVEL.NOTICE | D.LEVEL.SKIP, "ARGUMENT", argument.ToString());
      try {
        OnStart(argument);
        D.Write(D.LEVEL.NOTICE | D.LEVEL.SKIP, "LoggableProgram.MainFunction is closing normally.");
      }
      catch (LansaLinException e) {
        D.Dump(D.LEVEL.EMERG, e);
      }
      catch (Exception ex) {
        D.Dump(D.LEVEL.EMERG, ex);
      }
      PortThreadPool.DisposePortThreadPool();
      D.Write(D.LEVEL.NOTICE | D.LEVEL.SKIP, "===== Process has been terminated =====");
      System.Environment.Exit(0);
    } // LoggableProgram.MainFunction()

    /// <summary>
    /// This must run before OnStart so that the log is open and the handlers are subscribed before
    /// any message loop starts or any worker thread can throw.
    /// </summary>
    private static void Init(string LogFilename, bool LogAppend) {
      D.OpenLogFile(LogFilename, LogAppend);
      AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
      AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
      Application.ThreadException += OnThreadException;
    }

    static void   OnProcessExit(object sender, EventArgs e)
    {
      D.Write(D.LEVEL.NOTICE | D.LEVEL.SKIP, "===== OnProcessExit has been called =====");
      PortThreadPool.DisposePortThreadPool();
      D.CloseLogFile(MAX_LOG_CLOSE_WAIT);
    }

    /// <summary>
    /// ExceptionObject need not be an Exception. The "as" cast passes null to the reporter in that
    /// case.
    /// </summary>
    static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
      // MessageLoop 中以外の例外を捕捉
    {
      if (WorkerExceptionReporter == null) {
        D.Dump(D.LEVEL.EMERG, (Exception)args.ExceptionObject);
        System.Environment.Exit(0);
      }
      else {
        try {
          WorkerExceptionReporter(args.ExceptionObject as Exception);
        }
        finally {
          // The finally block makes the exit code 1 even if the reporter itself throws.
          System.Environment.Exit(1);
        }
      }
    } // OnUnhandledException

    static void OnThreadException(object sender, ThreadExceptionEventArgs args)
      // MessageLoop 内の例外を捕捉
    {
      if (UiExceptionRecovery == null) {
        D.Dump(D.LEVEL.EMERG, args.Exception);
        System.Environment.Exit(0);
      }
      else if (UiExceptionRecovery(args.Exception))
        ;
      else
        System.Environment.Exit(1);
    } // OnThreadException

    /// <summary>
    /// Used for bad command-line arguments. It logs to a fixed-name file in append mode, registers
    /// no handlers, and closes the log itself before exiting with code 0.
    /// </summary>
    public static void   TerminateByArgumentError(Exception e, string[] args)
    {
      D.OpenLogFile(D.GetFixedLogFilename("ArgumentError"), true);
      D.Dump(D.LEVEL.EMERG, e);
      D.Write(D.LEVEL.NOTICE, "ARGUMENT_COUNT", args.Length.ToString());
      D.Write(D.LEVEL.NOTICE, "===== Process has been terminated by ArgumentError =====");
      PortThreadPool.DisposePortThreadPool();
      D.CloseLogFile(MAX_LOG_CLOSE_WAIT);
      System.Environment.Exit(0);
    } // TerminateByArgumentError
  } // static class LoggableProgram
} // namespace LansaLin
