/*
 * Empty IInitializable; its Initialize does nothing.
 */
using Zenject;

public class PushWooshService : IInitializable
{
    public void Initialize()
    {
    }
}
