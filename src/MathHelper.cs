/// <summary>
/// Clamps subject into min..max inclusive; for example, Limit(12, 0, 10) gives 10.
/// </summary>
public class MathHelper
{
    public static int Limit(int subject, int min, int max)
    {
        if(subject <= min)
        {
            return min;
        }
        else if(subject >= max)
        {
            return max;
        }
        else
        {
            return subject;
        }
    }
}
