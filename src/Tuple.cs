/*
 * A mutable pair with public first and second fields; Tuple<T> pairs two values of one type, and
 * Tuple pairs two objects.
 */
using System;

public class Tuple<T,U>
{
  public T first = default(T);
  public U second = default(U);
  public Tuple()
  {
    first = default(T);
    second = default(U);
  }
  public Tuple(T obj1, U obj2)
  {
    first = obj1;
    second = obj2;
  }
}

public class Tuple<T> : Tuple<T, T>
{
  public Tuple() : base() { }
  public Tuple(T obj1, T obj2) : base(obj1, obj2) { }
}


public class Tuple : Tuple<object, object> 
{
  public Tuple() : base() { }
  public Tuple(object obj1, object obj2) : base(obj1, obj2) { }
}
