// Stand-in for the file server program AccessFileServer.exe: ArkUpdater reads its version; it does nothing.
class Program
{
    static void Main()
    {
    }
}
