using System;

public class Code
{
    public void Run()
    {
    }
}
