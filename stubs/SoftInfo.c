/*
 * SoftInfo.dll 的替身（stand-in）：原 SoftInfo.dll 是 Windows 本地库，此处不可得。
 * 编译为 libSoftInfo.so，TrainForm 以 DllImport("SoftInfo.dll") 调用，Mono 按此名找到它。
 * getSoftInfo 由参数算出一个字符串（数据文件密码），不解码任何内容、不含任何密钥；
 * Jet 替身（stubs/OleDb.cs）不检查这个密码。
 */
#include <stdio.h>
#include <stdlib.h>

/* 配置信息开始数字 */
int getBegin(void)
{
    return 17;
}

/* 配置信息结束数字 */
int getEnd(void)
{
    return 29;
}

/* 由数字算出软件信息字符串；内存新分配，由调用方（封送器）释放 */
char *getSoftInfo(int nv)
{
    char *s = malloc(16);
    unsigned int v = (unsigned int)nv;
    int i;
    for (i = 0; i < 8; i++) {
        s[i] = "abcdefghjkmnpqrstuvwxyz23456789"[v % 31];
        v = v / 31 + (unsigned int)i * 7;
    }
    s[8] = '\0';
    return s;
}
