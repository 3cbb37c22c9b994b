// Namespaces and types that using directives name, though nothing is taken from them.
namespace Optimum.Acc { }
namespace Optimum.Adm { }
namespace Optimum.Data.SqlBuilder { }
namespace Optimum.DB { }
namespace Optimum.Db.Managed { }
namespace Optimum.Etc { }
namespace Optimum.Fnd { }
namespace Optimum.Library.Data { }
namespace Optimum.Library.Http { }
namespace Optimum.Library.UI { static class Controls { } }
namespace Optimum.WinFrmsCS { class Settings { } }
namespace OptimumDemo.Resx { }
namespace Resx._eshop.Trd.PmnMethod { }
