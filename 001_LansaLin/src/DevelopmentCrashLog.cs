/*
 * Empty diagnostic hooks; because each is marked Conditional("DEBUG"), its call sites are dropped
 * unless DEBUG is defined.
 */
using System;
using System.Diagnostics;

namespace LansaLin {
    internal static class DevelopmentCrashLog {
        [Conditional("DEBUG")]
        internal static void Install() {
        }

        [Conditional("DEBUG")]
        internal static void Action(DiagnosticAction action, int value = 0) {
        }

        [Conditional("DEBUG")]
        internal static void Record(string category, Exception exception) {
        }
    }
}
