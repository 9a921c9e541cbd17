// Stand-in for the maker's assembly FiBuModul: the business-partner types, the values of kunden.eTyp.
namespace FiBuModul.Base
{
    public class GeschäftspartnerTyp
    {
        public static readonly GeschäftspartnerTyp Kunde = new GeschäftspartnerTyp(1);
        public static readonly GeschäftspartnerTyp Lieferant = new GeschäftspartnerTyp(2);

        private GeschäftspartnerTyp(int ID)
        {
            this.ID = ID;
        }

        public int ID { get; }
    }
}
