/*
 * The four Box2D contact callbacks a B2DContactListener listener can be added for, and the
 * handler it runs with the matched contact.
 */
namespace Box2D
{
    public enum B2DContactType
    {
        Begin,
        End,
        PreSolve,
        PostSolve
    }

    public delegate void B2DContactHandler(B2DContactData contactData);
}
