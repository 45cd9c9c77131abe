/*
 * An empty class with only a parameterless constructor.
 */
namespace socketplugin
{
      public class Table
    {
        
          

        public  Table(){ }
    }
}
