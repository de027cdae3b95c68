// Namespaces the handler imports that hold nothing it uses; they only need to exist.
namespace PrinoVex.Web.DataProvider.Repositories.CollectionRepo { }
namespace PrinoVex.Web.DataProvider.Model.CollectionRepo { }
namespace PrinoVex.Web.DataProvider.Model.Destination { }
namespace PrinoVex.Web.DataProvider.Controller.Migration { }
namespace PrinoVex.Web.DataProvider.Controller.Profile { }
namespace PrinoVex.Web.DataProvider.Controller.User { }
namespace PrinoVex.Web.DataProvider.Repository { }
