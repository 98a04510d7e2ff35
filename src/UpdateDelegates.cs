using System;
using System.IO;
using System.Windows.Forms;

namespace TrainInfo
{
    //获取车次时刻表数据代理  
    public delegate void queryScheduleDelegate(DataGridView view, int type, string sql, Object[] ps);

    //获取代售点数据代理  
    public delegate void queryAgentDataDelegate(DataGridView view, string sql);

    //更新下拉框中城市列表  
    public delegate void updateCityComboxDelegate(ComboBox box, int pid);

    //更新站名  
    public delegate void updateStationComboboxDelegate(ComboBox box, string input);

    //下载数据更新  
    public delegate void UpdateDataPackageDelegate(Stream inStream);  
  
    //下载数据压缩包解压完成  
    public delegate void UpdateCompleteDelegate();  
}
