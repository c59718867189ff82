/// <summary>
/// Two integer bounds, Min and Max; the constructor does not check that Min &lt;= Max.
/// </summary>
public struct Range
{
    public int		Min;
    public int		Max;

    public Range(int min, int max) {
        Min = min;
        Max = max;
    }
}
