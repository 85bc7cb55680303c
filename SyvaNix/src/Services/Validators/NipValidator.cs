namespace SyvaNix.Services.Validators;

/// <summary>
/// NIP: 10 cyfr (myślniki, spacje i prefiks PL są pomijane), cyfra kontrolna to suma ważona
/// pierwszych dziewięciu cyfr modulo 11.
/// </summary>
public class NipValidator(string columnName) : ColumnValidatorBase(columnName)
{
    private static readonly int[] Weights = [6, 5, 7, 2, 3, 4, 5, 6, 7];

    public override int Id => 1;
    public override string Name => "Walidator NIP";
    public override string Description => "numer NIP z poprawną cyfrą kontrolną";

    protected override bool IsValid(string value)
    {
        string nip = value.Replace("-", string.Empty).Replace(" ", string.Empty);
        if (nip.StartsWith("PL", StringComparison.OrdinalIgnoreCase))
        {
            nip = nip[2..];
        }
        if (!IsDigits(nip, 10))
        {
            return false;
        }
        int control = WeightedSumModulo(nip, Weights, 11);
        return control != 10 && control == nip[9] - '0';
    }
}
