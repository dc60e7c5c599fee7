// Calls one job of each part in the build, on input made here, and prints the results.
using Seldevex.Example;

Part003.Run();
Part001.Run();
await Part005.RunAsync();
await Part006.RunAsync();
await Part008.RunAsync();
await Part011.RunAsync();
Part009.Run();
await Part002.RunAsync(Environment.GetEnvironmentVariable("SELDEVEX_RADICALE_URL"));
