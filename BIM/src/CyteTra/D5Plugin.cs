/*
 * Declares the native entry points of D5Plugin.dll as P/Invoke externs and adds two managed
 * helpers on top of them. Strings are marshaled as UTF-16 because of CharSet.Unicode, and
 * SetLastError lets callers read the native error with Marshal.GetLastWin32Error after a call.
 * Most entry points take the opaque void* handle returned by CreateSession, so the class is unsafe
 * and callers need an unsafe context. D5GetCid and D5GetRenderVersion fill buffers allocated by
 * the caller, whose capacity goes in bufferLength. D5CreateSession adds instancing and
 * material-version setup to CreateSession, and D5DeleteElement removes an element's meshes from
 * both the native session and PluginStatus bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace BIM.CyteTra
{
  // DLLImports 方法
  internal static unsafe class D5Plugin
  {
    // 调用D5SetMaterialVersion
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5SetMaterialVersion(void* model,
      D5MaterialVersion version);

    // 调用SetModelFilePath
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void SetModelFilePath(void* model, string name);

    // 调用SetRelevantModelFilePath(用于灯光)
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void SetRelevantModelFilePath(void* model, string name);

    // 调用D5SetMaterialType(用于灯光材质)
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5SetMaterialType(void* model, string material_ID, D5MaterialType type);

    // 调用D5SetMaterialStringProperty
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5SetMaterialStringProperty(void* model, string material_ID, string propertyName, string stringValue);

    // 调用D5SetMaterialFloatProperty
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5SetMaterialFloatProperty(void* model, string material_ID, string propertyName, float floatValue);

    // 调用D5SetMaterialIntProperty
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5SetMaterialIntProperty(void* model, string material_ID, string propertyName, int integerValue);

    // 调用D5RemoveMaterialProperty
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5RemoveMaterialProperty(void* model, string material_ID, string propertyName);

    // 调用D5ProcessedSyncConnect
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern int D5ProcessedSyncConnect(void* model);

    // 调用DisConnect
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void DisConnect(void* model);

    // 调用HasConnected
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern bool HasConnected(void* model);

    // 调用CreateSession
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void* CreateSession();

    // 设置贴图文件夹
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void SetTextureFolder(void* model, string folder);

    // 调用D5AddMaterial
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5AddMaterial(void* model, string material_ID);


    //添加材质
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void AddMaterial(void* model, string materialName, string xmlSection);

    // 调用D5SendProcessed
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5SendProcessed(void* model);

    // 过程模型保存
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5SaveProcessedToFile(void* model, string fileName);

    // 调用D5SaveMaterialToFile
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5SaveMaterialToFile(void* model, string fileName);

    // 调用DestroySession
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void DestroySession(void* model);


    // 调用StartLinkD5Render
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern int StartLinkD5Render(string name);

    // 调用GetD5RenderStatus
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern int GetD5RenderStatus(ref bool userCancel);

    //调用SendCameraTransformFov
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void SendCameraTransformFov(void* model, float[] cameraTransform, float fov);

    //调用AddScene
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void AddScene(void* model, string sceneId, string sceneName, float[] cameraTransform, float fov);

    //调用SendScenes
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void SendScenes(void* model, string modelFileName);


    //设置渲染端 路径
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern bool SetD5RenderPath(string name);

    //添加灯光
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void SendLightsDataXml(void* model, string modelFileName, string xml);

    //获取本机CID
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5GetCid(char[] cid, int bufferLength);

    //获取本机渲染端版本号
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5GetRenderVersion(System.Text.StringBuilder version, int bufferLength);

    //D5开始节点
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5BeginNodeHint(void* model,
    string elementId,
    float[] transform,
    int triangleCount,
    string nodePath
    );

    //是否开启 mesh instance
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void SetGenMatInstances(void* model, bool gen);

    //D5添加三角面片
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void MaxAddTriangles(void* model,
      string material_ID,
      int posDataSize,
      float[] posData,
      float[] normalData,
      float[] uvData,
      CoordOrder coordorder);

    //D5删除单一节点
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void MaxDeleteNode(void* model,
    string elementId
    );

    //D5结束节点
    [DllImport("D5Plugin.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern void D5EndNode(void* model);


    //创建链接对象 和CreateSession 一致
    public static void* D5CreateSession()
    {
      // The raw session handle comes first, and every call below configures it before it is handed
      // back.
      var model = CreateSession();
      // Mesh instancing is switched on for every session, whatever the version check below
      // decides.
      D5Plugin.SetGenMatInstances(model, true);
      if (PluginStatus.IsMoreThanVersion("2.3.2.929"))
      {
        // With BetaTools on, the choice follows Setting.UseMaterialV2, the toggle in the beta
        // window. Otherwise PluginStatus.UseMaterialV2 decides.
        if (Setting.BetaTools)
        {
          if (Setting.UseMaterialV2)
          {
            PluginStatus.SetGlobalMaterialVersion(D5MaterialVersion.MAT_V2);
          }
          else
          {
            PluginStatus.SetGlobalMaterialVersion(D5MaterialVersion.MAT_V1);
          }
        }
        else
        {
          if (PluginStatus.UseMaterialV2)
          {
            PluginStatus.SetGlobalMaterialVersion(D5MaterialVersion.MAT_V2);
          }
          else
          {
            PluginStatus.SetGlobalMaterialVersion(D5MaterialVersion.MAT_V1);
          }
        }
        // Sends PluginStatus.GlobalMATVersion, read after one of the SetGlobalMaterialVersion
        // calls above, so the session uses the version just chosen.
        D5SetMaterialVersion(model, PluginStatus.GlobalMATVersion);
      }
      // The caller owns the returned handle and passes it to the other entry points, such as
      // DestroySession.
      return model;
    }

    /// <summary>
    /// Removes every mesh node that belongs to one element, in the native session and in
    /// PluginStatus.MeshDatabase.
    /// </summary>
    public static void D5DeleteElement(void* model, string elementId)
    {
      // An element id that is not registered is a no-op, so no native delete calls are made.
      if (PluginStatus.MeshDatabase_ElementIds.Contains(elementId))
      {
        PluginStatus.MeshDatabase_ElementIds.Remove(elementId);
        // The loop walks a ToHashSet copy, so removing entries from MeshDatabase inside the loop
        // does not change the collection being enumerated.
        foreach (var meshId in PluginStatus.MeshDatabase.ToHashSet())
        {
          // Mesh ids are the element id plus "_" plus a suffix. For element "123", ids "123_0" and
          // "123_1" match, while "1234_0" does not, because the underscore stops one id from
          // matching as a prefix of another.
          if (meshId.StartsWith(elementId + "_"))
          {
            // The node is deleted on the native side before its id is dropped from MeshDatabase,
            // so both stay in step for each mesh.
            D5Plugin.MaxDeleteNode(model, meshId);
            PluginStatus.MeshDatabase.Remove(meshId);
          }
        }
      }
    }
  }//D5Plugin
}// BIM
