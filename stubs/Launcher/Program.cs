// The start: does Android's part and no more (written as the app comes into the build).
public static class Program
{
    public static int Main(string[] args) => 0;
}
