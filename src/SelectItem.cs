/*
 * Holds one selectable entry (id, display name, pinyin) and tests whether typed text is a prefix
 * of either string; ToString returns the name, so lists show it.
 */
using System;

namespace TrainInfo
{
    class SelectItem
    {
         private int id;   
        private string name;   
        private string pinyin;  
        public SelectItem(int id,String name,String py)  
        {  
            this.id = id;  
            this.name = name;  
            this.pinyin = py;  
        }  
      
        //匹配，筛选列表使用，当前为：搜索开始匹配  
        public bool isMatch(String fix)  
        {
            bool result=false;
            // Checks the name first, then the pinyin, skipping null or empty fields. For example,
            // with pinyin "beijing", the input "bei" matches; matching is case-sensitive.
            try{
            if(!string.IsNullOrEmpty(this.name))
            {
            if(this.name.StartsWith(fix))  
            {  
                return true;  
            }  
            }  
            
            if( !string.IsNullOrEmpty(this.pinyin))
            {
            if(this.pinyin.StartsWith(fix))  
            {  
                return true;  
            }   
             }
            }catch(Exception e)
            {
               // StartsWith throws on a null argument, so a null input ends here and gives false.
               result = false;
            }
            return result;  
        }  
      
        public override string ToString()  
        {  
            return name;  
        }  
      
        public int getId()  
        {  
            return id;  
        }  
    }
}
