using System.Text.RegularExpressions;

namespace SyvaNix.Services.Validators;

/// <summary>
/// Adres e-mail: jedna @, niepusta nazwa i domena z kropką, bez spacji.
/// </summary>
public partial class EmailValidator(string columnName) : ColumnValidatorBase(columnName)
{
    public override int Id => 4;
    public override string Name => "Walidator e-mail";
    public override string Description => "adres e-mail w postaci nazwa@domena.pl";

    protected override bool IsValid(string value)
    {
        return EmailRegex().IsMatch(value);
    }

    [GeneratedRegex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$")]
    private static partial Regex EmailRegex();
}
