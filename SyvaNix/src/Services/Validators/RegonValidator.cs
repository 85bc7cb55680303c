namespace SyvaNix.Services.Validators;

/// <summary>
/// REGON: 9 albo 14 cyfr, cyfra kontrolna to suma ważona modulo 11 (wynik 10 oznacza 0).
/// </summary>
public class RegonValidator(string columnName) : ColumnValidatorBase(columnName)
{
    private static readonly int[] Weights9 = [8, 9, 2, 3, 4, 5, 6, 7];
    private static readonly int[] Weights14 = [2, 4, 8, 5, 0, 9, 7, 3, 6, 1, 2, 4, 8];

    public override int Id => 2;
    public override string Name => "Walidator REGON";
    public override string Description => "numer REGON (9 lub 14 cyfr) z poprawną cyfrą kontrolną";

    protected override bool IsValid(string value)
    {
        string regon = value.Replace("-", string.Empty).Replace(" ", string.Empty);
        int[]? weights = IsDigits(regon, 9) ? Weights9 : IsDigits(regon, 14) ? Weights14 : null;
        if (weights == null)
        {
            return false;
        }
        return WeightedSumModulo(regon, weights, 11) % 10 == regon[^1] - '0';
    }
}
