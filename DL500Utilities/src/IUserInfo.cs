/*
 * Gives a user's name, plus an index and a language that are both nullable ints.
 */
using DL500.Api;

namespace DL500.Utilities {
    public interface IUserInfo : IPanelControl {
        int? Index { get; }
        string Name { get; }
        int? Language { get; }
    }
}
