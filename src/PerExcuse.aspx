<%@ Page Language="C#" %>
<html>
<head><meta charset="utf-8" /></head>
<body>
    <form id="form1" runat="server">
        <asp:GridView ID="GridView1" runat="server" DataSourceID="ObjectDataSource1" AllowPaging="True" PageSize="10" AutoGenerateColumns="False">
            <Columns>
                <asp:BoundField DataField="BillNO" HeaderText="單號" />
                <asp:BoundField DataField="PersonID" HeaderText="員工編號" />
                <asp:BoundField DataField="BeginDate" HeaderText="起始日期" />
                <asp:BoundField DataField="BeginTime" HeaderText="起始時間" />
                <asp:BoundField DataField="EndDate" HeaderText="結束日期" />
                <asp:BoundField DataField="EndTime" HeaderText="結束時間" />
                <asp:BoundField DataField="ExcuseCount" HeaderText="時數" />
            </Columns>
        </asp:GridView>
        <asp:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="ODS_PerExcuse_DataReader" SelectMethod="Select_PerExcuse" SelectCountMethod="GetCount_PerExcuse" EnablePaging="True" SortParameterName="SortColumn">
            <SelectParameters>
                <asp:Parameter Name="SortColumn" Type="String" />
                <asp:Parameter Name="startRowIndex" Type="Int32" />
                <asp:Parameter Name="maximumRows" Type="Int32" />
                <asp:QueryStringParameter Name="mg_id" QueryStringField="mg_id" Type="String" />
                <asp:QueryStringParameter Name="BeginDate" QueryStringField="BeginDate" Type="String" />
                <asp:QueryStringParameter Name="set_ClockDate" QueryStringField="set_ClockDate" DefaultValue="19110101" Type="String" />
            </SelectParameters>
        </asp:ObjectDataSource>
    </form>
</body>
</html>
