// The windows and clients under test share process-wide state (ClientVar.myClient, Config), so the
// test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
