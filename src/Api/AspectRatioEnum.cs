namespace Api
{
    // aspect ratio of a document
    public enum AspectRatioEnum
    {
        Ratio_16x9,
        Ratio_4x3
    }
}
