// The CsvHelper 2.x names this project uses, over the same types of the served CsvHelper 12.
namespace CsvHelper { public interface ICsvFactory : IFactory {} public class CsvFactory : Factory, ICsvFactory {} }
namespace CsvHelper.Configuration { public class CsvConfiguration : Configuration {} }
