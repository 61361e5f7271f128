namespace TicketGraficoV2;

partial class Ticket {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose( bool disposing ) {
        if( disposing && ( components != null ) ) {
            components.Dispose();
        }
        base.Dispose( disposing );
    }

    private void InitializeComponent() {
        this.SuspendLayout();
        this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size( 284, 261 );
        this.Name = "Ticket";
        this.Text = "Form1";
        this.Load += new System.EventHandler( this.Ticket_Load );
        this.ResumeLayout( false );
    }
}
