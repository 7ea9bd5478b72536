namespace PublicDomain
{
   public delegate void CallbackNoArgs();
   public delegate void CallbackWithInt(int i);
   public delegate void CallbackWithString(string str);
   public delegate void CallbackWithRock(object rock);
}
