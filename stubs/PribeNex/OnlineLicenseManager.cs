// Stand-in for the maker's online licence library (PribeNex). The licence server cannot be had
// here, so this replacement always refuses: registration fails with a reason, and the check
// answers a mode that lets no start continue. Nothing in it can be set to pass.
using System;
using System.Threading.Tasks;

namespace PribeNex
{
    /// <summary>What the caller has to show after a licence check.</summary>
    public enum LizenzDialogModus
    {
        KeinDialog,
        TestInfo,
        Gesperrt
    }

    /// <summary>Result of a licence check.</summary>
    public class LizenzPruefErgebnis
    {
        public LizenzDialogModus DialogModus { get; set; }
        public DateTime? GueltigBis { get; set; }
        public string? Grund { get; set; }
    }

    public static class OnlineLicenseManager
    {
        private const string Ablehnung = "Der Lizenzserver ist nicht verfügbar; dieser Ersatz lehnt jede Lizenz ab.";

        public static Task<(bool Erfolg, string? Meldung)> RegistriereNeueLizenzAsync(string email)
        {
            return Task.FromResult<(bool, string?)>((false, Ablehnung));
        }

        public static Task<LizenzPruefErgebnis> PruefeLizenzAsync()
        {
            return Task.FromResult(new LizenzPruefErgebnis { DialogModus = LizenzDialogModus.Gesperrt, Grund = Ablehnung });
        }
    }
}
