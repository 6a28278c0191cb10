/*
 * Holds the native library name and the Cdecl calling convention that every P/Invoke import
 * shares.
 */
namespace EcrLibrary
{
  public class Config
  {
    public const string libName = "libeService_integration.dll";

    public const System.Runtime.InteropServices.CallingConvention callingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl;
  }
}
