/*
 * Types of the Android screens: the model a fragment shows, and how an overlay slides in.
 */
namespace FreeTheFruit.Droid
{
    public interface IViewModel<T>
    {
        T ViewModel { get; }
    }

    /// <summary>
    /// None keeps the default fragment transition.
    /// </summary>
    public enum TransitionType
    {
        None,
        SlideLeft,
        SlideUp
    }
}
