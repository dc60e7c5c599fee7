// Calls one job of each part in the build, on input made here, and prints the results.
using Seldevex.Example;

Part003.Run();
