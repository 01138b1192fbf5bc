/*
 * Command-line demo that configures one EET object from its arguments, sets two tax amounts and
 * sends one sale. It prints the version, the returned string and the result fields, and exits with
 * Vysl.
 */
using System;
using GARMERIA;

// Sends one sale through EET.dll: EetExample.exe cert.p12 password [service URL] [DIČ]
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: EetExample.exe cert.p12 password [service URL] [DIČ]");
            return 2;
        }
        // The DIČ comes from the fourth argument and otherwise falls back to a fixed default; the
        // operation and register ids are always fixed.
        var eet = new EET { CertSb = args[0], CertHeslo = args[1], DIC = args.Length > 3 ? args[3] : "CZ00000019", IDProvoz = "273", IDPokl = "/5546/RO24" };
        if (args.Length > 2)
            eet.SetURL = args[2];
        eet.SetT_("T_Zakl_DPH1", "100.00");
        eet.SetT_("T_DPH1", "21.00");
        Console.WriteLine(eet.Ver);
        Console.WriteLine(eet.Trzba_kr_string("", true, "0/6460/ZQ42", "", "", "121.00"));
        Console.WriteLine("Vysl: " + eet.Vysl + ", UUID: " + eet.UUID + ", BKP: " + eet.BKP);
        return eet.Vysl;
    }
}
