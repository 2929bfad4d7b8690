/*
 * Defines two run states; Running is zero, so an unset RunState reads as Running.
 */
namespace Prideza.Engine
{
    public enum RunState
    {
        Running,Waiting
    }
}
