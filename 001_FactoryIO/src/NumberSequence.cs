using System.Collections.Generic;

/// <summary>
/// The instance numbers of one kind of part: Take hands out the lowest positive number not in use, and a number
/// given back with Return is handed out again.
/// </summary>
public class NumberSequence
{
    private readonly SortedSet<int> _inUse = new SortedSet<int>();

    public int Take()
    {
        int number = 1;
        foreach (int used in _inUse)
        {
            if (used != number)
                break;
            number++;
        }
        _inUse.Add(number);
        return number;
    }

    public void Return(int number)
    {
        _inUse.Remove(number);
    }
}
