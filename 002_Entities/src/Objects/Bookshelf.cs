/*
 * A Decoration subtype that adds no members of its own.
 */
namespace Objects {
    public class Bookshelf : Decoration {
    }
}
