// 引用但未使用的命名空间
namespace GtS { }
namespace GuiDB { }
namespace MyPlPlCadIni { }
namespace Cal_Interface { }
namespace Pro_Rev { }
namespace Pub_Class { }
namespace ProjectPub_Rev { }
namespace YJK_PRO { }
namespace SAT { }
namespace Fileoperation { }
namespace ETABS_PRO { }
namespace LeadToCAD { }
namespace enOrCn { }
namespace PhUtility { }
