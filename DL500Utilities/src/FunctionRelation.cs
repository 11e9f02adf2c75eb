/*
 * Maps the panel's numeric function-relation codes to names. The values run without gaps from 0 to
 * 18: RasFunctionKey entries take 2–8 and FobButton entries take 9–18.
 */
namespace DL500.Utilities {
    /// <summary>
    /// Just mapping of function relation names from panel
    /// </summary>
    public enum FunctionRelation {
        None = 0,
        Action = 1,
        RasFunctionKey1 = 2,
        RasFunctionKey2 = 3,
        RasFunctionKey3 = 4,
        RasFunctionKey4 = 5,
        RasFunctionKeyA = 6,
        RasFunctionKeyB = 7,
        RasFunctionKeyC = 8,
        FobButton1 = 9,
        FobButton2 = 10,
        FobButton3 = 11,
        FobButton4 = 12,
        FobButton12 = 13,
        FobButton13 = 14,
        FobButton14 = 15,
        FobButton23 = 16,
        FobButton24 = 17,
        FobButton34 = 18
    }
}
