// Example: every card reader operation through SerialCardReader. Start the stand-in first (README).
using System;
using System.Linq;
using CardReader;

namespace CardReaderExample
{
    public class Program
    {
        /// <summary>
        /// Prints only the blocks that hold bytes, which are the ones ReadSector filled, as hex,
        /// followed by the sector's CheckSum result.
        /// </summary>
        private static void Print(string title, Sector sector)
        {
            Console.WriteLine("{0}:", title);
            foreach (var block in sector.Content.Where(b => b.Content.Count > 0))
                Console.WriteLine("  block {0}: {1}", block.Index, BitConverter.ToString(block.Content.ToArray()));
            Console.WriteLine("  CheckSum: {0}", sector.CheckSum());
        }

        public static void Main(string[] args)
        {
            // The COM port comes from the first argument, or is 4 if there is none.
            ICardReader reader = new SerialCardReader(args.Length > 0 ? int.Parse(args[0]) : 4);
            Console.WriteLine("Serial number: {0:X8}", reader.ReadSN());
            Console.WriteLine("Beep: {0}", reader.Beep(20));
            // This key is read from the card with the blank key. It then becomes the new key of
            // sectors 2 and 3, since the last two arguments run from sector 2 for two sectors.
            string key = reader.ReadEncryptorCard();
            Console.WriteLine("System key: {0}", key);
            Console.WriteLine("Encrypt sectors 2 and 3: {0}", reader.EncryptSector(PaswwordType.Keya, SerialCardReader.BlankPassword, key, 2, 2));

            var card = new CardContent { CardNo = 10086, CardName = "张三", Cash = 125.5, Subsidy = 30 };
            Console.WriteLine("WriteCard: {0}", reader.WriteCard(key, card, 2));
            Print("Sector 2", reader.ReadSector(key, 2, 2));
            try
            {
                // Once sector 2 has been re-keyed, the blank key is expected to be refused. The
                // CardException carries the reader's status in ErrorCode.
                reader.ReadSector(SerialCardReader.BlankPassword, 2);
                Console.WriteLine("Blank-card key: read");
            }
            catch (CardException e)
            {
                Console.WriteLine("Blank-card key refused: {0} (status {1})", e.Message, e.ErrorCode);
            }
            Console.WriteLine("ClearCard: {0}", reader.ClearCard(key, 2));
            // Three blocks are read so that all three blocks ClearCard zeroed are shown.
            Print("Sector 2 cleared", reader.ReadSector(key, 2, 3));
        }
    }
}
