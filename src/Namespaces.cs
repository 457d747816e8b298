// Namespaces named by `using` directives of the library's files that hold no type of their own.
namespace DSS.Common { }
namespace DSS.DataOperationLib { }
namespace DSS.FileOperationLib.Helper { }
namespace DSS.FileOperationLib.Properties { }
namespace DSS.FileSystemLib { }
namespace DSS.ImageConvertLib { }
namespace DSS.NetInfoLib { }
namespace DSS.RecorderLib { }
namespace DSS.VPNLib { }
namespace DSS.WebServiceLib { }
namespace DSS.WFORMSCONTROLLib { }
namespace DSS.WorkflowLib { }
namespace DSS.WorkItemLib { }
namespace Minoza.FilenameRestriction { }
namespace Minoza.JobnumInfo { }
namespace Minoza.MultiLanguageDictionary { }
