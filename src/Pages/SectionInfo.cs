/*
 * Holds a section count together with an array giving the paragraph count of each section.
 */
namespace TelroLia.Pages
{
    internal class SectionInfo
    {
        public int NumOfSection;
        public int[] NumOfParagraphInSection = new int[1];
        public SectionInfo(int section, int[] paragraph)
        {
            NumOfSection = section;
            NumOfParagraphInSection = paragraph;
        }
    }
}
