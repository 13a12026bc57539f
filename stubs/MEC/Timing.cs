// Stand-in for More Effective Coroutines (MEC): the game imports the namespace but calls none of it.
namespace MEC
{
    public static class Timing { }
}
